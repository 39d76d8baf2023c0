/*
 * Plays a notification sound through the Win32 PlaySound call when the general options enable it,
 * and lets no exception escape to the caller.
 */
using System;
using SOLVARIO.Common;
using System.Runtime.InteropServices;

namespace BelreVia.Metro.Services
{
    class SoundManager : ISoundManager
    {
        #region Consts

        public const int SND_ASYNC = 0x0001;
        public const int SND_FILENAME = 0x00020000;
        public const int SND_PURGE = 0x0040;

        #endregion

        /// <summary>
        /// A relative path, resolved against the process's current directory.
        /// </summary>
        private const string FLASH = "Assets/sound1.wav";

        [DllImport("WinMM.dll")]
        public static extern bool PlaySound(string fname, int mod, int flag);

        public void Play()
        {
            try
            {
                if (CoreGlobal.AppData.Options.General.PlaySound)
                {
                    Play(FLASH);
                }
            }
            catch (Exception)
            {
            }
        }

        static void Play(string fname)
        {
            try
            {
                // SND_FILENAME treats the string as a file path and SND_ASYNC returns at once; the
                // bool result isn't checked, so only thrown errors are logged.
                var result = PlaySound(fname, 0, SND_FILENAME | SND_ASYNC);
            }
            catch (Exception err)
            {
                PDLog.Error(err, "Failed to play notification");
            }
        }
    }
}
