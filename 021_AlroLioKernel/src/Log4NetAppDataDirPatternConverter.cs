/*
 * Writes a fixed directory wherever its pattern appears in a log4net layout: the per-user local
 * application data folder joined with PdConstants.ProductRootDir, computed once per converter
 * instance.
 */
using System;
using System.IO;
using System.Windows.Forms;
using log4net.Util;

namespace AlroLio.Kernel {
    // ReSharper disable once InconsistentNaming
    public class Log4NetAppDataDirPatternConverter : PatternConverter {
        readonly string _appDataDir;

        public Log4NetAppDataDirPatternConverter() {
            string exeLocation = Application.StartupPath;
            // Log paths resolve to %LocalAppData%\ValteVikApp.
            _appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PdConstants.ProductRootDir);
        }

        protected override void Convert(TextWriter writer, object state) {
            writer.Write(_appDataDir);
        }
    }
}
