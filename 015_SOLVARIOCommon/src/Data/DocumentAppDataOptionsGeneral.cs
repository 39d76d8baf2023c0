/*
 * General options: the constructor sets PlaySound from its argument and always sets AutoSavePeriod
 * to 10 milliseconds, which callers can change through the setter.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DocumentAppDataOptionsGeneral
    {
        public DocumentAppDataOptionsGeneral(bool playSound)
        {            
            PlaySound = playSound;
            AutoSavePeriod = TimeSpan.FromMilliseconds(10);
        }

        public bool PlaySound { get; set; }

        public TimeSpan AutoSavePeriod { get; set; }
    }
}
