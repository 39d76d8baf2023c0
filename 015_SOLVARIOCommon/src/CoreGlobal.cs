using System;

using SOLVARIO.Common.Data;

namespace SOLVARIO.Common
{
    /// <summary>
    /// Stores shared data, so all client instances has access to it and should be common for all platforms
    /// </summary>
    public class CoreGlobal
    {
        /// <summary>
        /// Static state shared by every caller in the process. Nothing here initializes it.
        /// </summary>
        public static bool IsFirstRun { get; set; }

        public static DocumentAppData AppData { get; set; }

        public static DocumentWorkspace Workspace { get; set; }
        /// <summary>
        /// Current document
        /// </summary>
        public static DocumentManual CurrentManual { get; set; }

        [Obsolete]
        public static GalaSoft.MvvmLight.Messaging.IMessenger Messenger
        { 
            get
            {
                // Resolved from the container on each access rather than cached.
                return PDRuntimeContext.Current.IoC.Resolve<GalaSoft.MvvmLight.Messaging.IMessenger>();
            }
        }

        public static UserProfileEntity AuthenticatedUser { get; set; }

        /// <summary>
        /// DpiScale stays at 0 until it is set.
        /// </summary>
        public static double DpiScale { get; set; }
    }
}
