/*
 * Represents one hotkey row in the options UI: its type, display name, key gesture and status,
 * plus an editing flag. RememberState, RevertState and ResetRememberedState form an undo point for
 * the gesture: remember before editing, then either revert to cancel or reset to accept.
 * UIOptionsMapper converts it to and from the HotkeyInfo model.
 */
using GalaSoft.MvvmLight;
using SOLVARIO.Common.Data;
using System.Windows.Input;
using System;
using Se7enRedLines.UI;

namespace SOLVARIO.UI.Data
{
    public class HotkeyInfoViewModel : ObservableObject
    {
        #region Private

        private string _name;
        private KeyGesture _gesture;
        private HotkeyStatus _status;
        private bool _isEditing;
        /// <summary>
        /// Saved gesture for cancelling an edit; null means nothing is remembered.
        /// </summary>
        private KeyGesture _rememberedGesture;

        #endregion


        public HotkeyInfoViewModel(PdHotkeyType hotkeyType, string name, KeyGesture gesture, HotkeyStatus status)
        {
            Type = hotkeyType;
            _name = name;
            _gesture = gesture;
            _status = status;
            
        }


        /// <summary>
        /// Fixed after construction; the mapper uses it as the dictionary key when writing hotkeys
        /// back.
        /// </summary>
        public PdHotkeyType Type { get; protected set; }

        #region Public Properties
        public string Name
        {
            get { return _name; }
            set
            {
                Set("Name", ref _name, value);
            }
        }

        public KeyGesture Gesture
        {
            get { return _gesture; }
            set { Set("Gesture", ref _gesture, value); }
        }

        public HotkeyStatus Status
        {
            get { return _status; }
            set { Set("Status", ref _status, value); }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set("IsEditing", ref _isEditing, value); }
        }

        /// <summary>
        /// Call before an edit starts. If the current gesture is null, nothing is remembered and a
        /// later RevertState does nothing.
        /// </summary>
        public void RememberState()
        {
            _rememberedGesture = Gesture;
        }
        /// <summary>
        /// Restores the saved gesture through the Gesture setter, so bindings are notified when it
        /// differs.
        /// </summary>
        public void RevertState()
        {
            if(_rememberedGesture != null)
            {
                Gesture = _rememberedGesture;
                // Clearing makes the undo one-shot: a second RevertState without a new
                // RememberState leaves the gesture unchanged.
                _rememberedGesture = null;
            }
        }

        /// <summary>
        /// Accepts the current gesture by dropping the undo point without touching Gesture.
        /// </summary>
        public void ResetRememberedState()
        {
            _rememberedGesture = null;
        }

        #endregion
    }
}
