/*
 * Window layout settings for the workspace, article and recording windows, plus notes panel height
 * and visibility and outline width, stored as given.
 */
using System.Windows;

namespace SOLVARIO.Common.Data
{
    public class UIParameters
    {
        /// <summary>
        /// In Default, the recording window gets MediaSize.Empty as its size, while the other two
        /// get 1000x600.
        /// </summary>
        public UIParameters(UIWindowParameters workspaceWindow, UIWindowParameters articleWindow, UIWindowParameters recordingWindow,
            int notesHeight, bool notesShow, int outlineWidth)
        {
            WorkspaceWindow = workspaceWindow;
            ArticleWindow = articleWindow;
            RecordingWindow = recordingWindow;
            NotesHeight = notesHeight;
            NotesShow = notesShow;
            OutlineWidth = outlineWidth;
        }

        public UIWindowParameters WorkspaceWindow { get; set; }

        public UIWindowParameters ArticleWindow { get; set; }

        public UIWindowParameters RecordingWindow { get; set; }

        public int NotesHeight { get; set; }

        public bool NotesShow { get; set; }

        public int OutlineWidth { get; set; }
    }
}
