using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using SOLVARIO.Common.Logging;
using SOLVARIO.Core.Properties;
using System.Windows.Forms;

namespace SOLVARIO.Core.PDSettings
{
    public static partial class AppSettings
    {
        /// <summary>
        /// Besides the instance settings, the static members manage per-process work folders under
        /// the roaming application data folder.
        /// </summary>
        [Serializable]
        public class General : ISettings
        {
            /// <summary>
            /// Named system mutex, so only one process in the session clears the shared temp
            /// folders at a time.
            /// </summary>
            private const string _tmpClearInstanceMutexName = "SS_TMP_{78F3E463-0E45-4FA3-9895-8255516D7622}";

            /// <summary>
            /// Const that represents relative path for all ValteVik temporary files
            /// </summary>
            private const string RelativeTempStorage = @"ValteVikv3\Tmp";
            private const string RelativeTempBackupFileStorage = @"ValteVikv3\Backup";
            private const string RelativeLastSavedStorage = @"ValteVikv3\LastSaved";
            /// <summary>
            /// The static fields are shared by all instances. SetupWorkFloders must run before any
            /// path property is used, otherwise the folder names are null.
            /// </summary>
            private static volatile Mutex _mutexInstance;
            private static string _tempFolderName;
            private static string _autoSaveFolderName;

            public static void SetupWorkFloders()
            {
                // Each process gets its own random 5-character subfolder, for example Tmp\3f9a1,
                // so instances do not share temp or auto-save files.
                var uid = GetInstanceIdentifier();
                _tempFolderName = string.Format("{0}\\{1}", RelativeTempStorage, uid);
                _autoSaveFolderName = string.Format("{0}\\{1}", RelativeLastSavedStorage, uid);

                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _tempFolderName);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                folder = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _autoSaveFolderName );
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }

            private static string GetInstanceIdentifier()
            {
                // Only the first 5 hex characters of a GUID are used, so collisions between
                // processes are possible but unlikely.
                return Guid.NewGuid().ToString().Substring(0, 5);
            }

            /// <summary>
            /// Tries to clear temporary files of this application
            /// </summary>
            public static void TryClearAllTemps()
            {

                // if it was created for the first time
                bool createdNew;
                // The mutex is created with initial ownership and kept in a static field, which
                // holds the handle for the life of the process. Later processes see createdNew as
                // false and skip the clearing.
                _mutexInstance = new Mutex(true, _tmpClearInstanceMutexName, out createdNew);

                if (createdNew)
                {
                    // By design - all clear temp method is recursive delete/creation process - one 
                    // of the most slowest process in the system (I/O)
                    //
                    // This method can be executed on app boot, so we have to guaratee that it will be 
                    // executed in just one reference in the current user space session. That is the current
                    // mutex instance role

                    SystemLog.Instance.Info("TempFolderHelper::TryClearTemps: Executing.");

                    try
                    {
                        // clear temp folder
                        var dir = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) , RelativeTempStorage);
                        // Recursive delete of every instance's temp data. It throws if the folder
                        // is absent, and that exception is only logged.
                        Directory.Delete(dir, true);

                        // clear session folder
                        dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RelativeLastSavedStorage);
                        // Skipped if the temp delete above throws, because both deletes share one
                        // try block.
                        Directory.Delete(dir, true);

                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Error(ex);
                    }
                }

            }

            public General()
            {
                CheckForUpdates = true;
                PlaySound = true;
                ExitOnClose = true;
                // Auto-save is checked by default with a value of 1.
                AutoSavePeriod = new OptionEntry<int>(
                    true, 1);
                KeepLastImages = true;
                NumberOfImagesToKeep = 20;
            }

            public bool CheckForUpdates { get; set; }
            
            public bool PlaySound { get; set; }

            public bool KeepLastImages { get; set; }

            public bool ExitOnClose { get; set; }

            public OptionEntry<int> AutoSavePeriod { get; set; }

            /// <summary>
            /// Time (UTC) of first startup of the program. Can be null when this is fist startup
            /// </summary>
            public DateTime? FirstStartupTime { get; set; }

            /// <summary>
            /// Name of unique temporary folder that was allocated for this ValteVik instance on system startup
            /// </summary>
            private static string TempFolderName
            {
                get { return _tempFolderName; }
            }

            /// <summary>
            /// Name of unique temporary folder for auto saved session
            /// </summary>
            private static string AutoSavedSessionFolderName
            {
                get { return _autoSaveFolderName; }
            }

            /// <summary>
            /// Generates unique path for auto saved session in auto save folder and returns generated path
            /// </summary>
            /// <returns>Generated path.</returns>
            public string GenerateAutoSavePath()
            {
                var path = Path.Combine(PathToAutoSaveFolder, string.Format("{0}.sshistory", Guid.NewGuid().ToString()));
                return path;
            }

            /// <summary>
            /// Generates unique path for backup file in backups folder and returns generated path
            /// </summary>
            /// <returns>Generated path.</returns>
            public string GenerateBackupFilePath()
            {
                if (!Directory.Exists(PathToBackupsFolder))
                    Directory.CreateDirectory(PathToBackupsFolder);
                var path = Path.Combine(PathToBackupsFolder, string.Format("{0}.ssx", Guid.NewGuid().ToString()));
                return path;
            }

            /// <summary>
            /// Generates unique file name for temporary storage of file with preferred extension
            /// </summary>
            /// <param name="extension">Preferred file extension. Default value is png</param>
            /// <returns>Generated file name.</returns>
            public string GenerateTempFileName(string context = "", string extension = "png")
            {
                string fileName = string.Empty;
                if (!string.IsNullOrEmpty(context))
                {
                    fileName = Regex.Replace(context, "[^a-zA-Z0-9 _]", string.Empty); 
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        if (fileName.Length > 10) fileName = fileName.Substring(0, 10);

                        var tempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), TempFolderName, GetInstanceIdentifier());
                        if (!Directory.Exists(tempFolder))
                            Directory.CreateDirectory(tempFolder);

                        return Path.Combine(tempFolder, string.Format("{0}.{1}", fileName, extension));
                    }
                }

                // Falls back to a GUID name when no context is given or nothing is left after
                // filtering.
                if (string.IsNullOrEmpty(fileName))
                    fileName = Guid.NewGuid().ToString();

                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                    TempFolderName, string.Format("{0}.{1}", fileName, extension));
            }

            /// <summary>
            /// Gets path to folder that is used for temporary storage of this application
            /// </summary>
            public string PathToTempFiles
            {
                get
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), TempFolderName);
                }
            }

            public string PathToHelpFile
            {
                get
                {
                    // Resolved relative to the executable's folder rather than application data.
                    return System.IO.Path.Combine(Application.StartupPath, "Assets", "Help.ssx");
                }
            } 

            /// <summary>
            /// Gets path to folder that is used for tepmorary storage of auto saved documents
            /// </summary>
            public string PathToAutoSaveFolder
            {
                get
                {
                    return Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AutoSavedSessionFolderName );
                }
            }

            public string PathToBackupsFolder
            {
                get
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RelativeTempBackupFileStorage);
                }
            }

            public int NumberOfImagesToKeep { get; set; }
        }
    }
}
