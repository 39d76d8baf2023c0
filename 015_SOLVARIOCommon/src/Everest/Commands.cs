using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace Se7enRedLines.UI.Command {
    /// <summary>
    /// A named command with bindable enabled, visible and checked states.
    /// </summary>
    public abstract class CommandBase : ObservableObject, ICommand {
        private bool _isEnabled;
        private bool _isVisible;
        /// <summary>
        /// IsChecked always starts false, because the constructor does not set it.
        /// </summary>
        private bool _isChecked;

        protected CommandBase(string name, bool enable, bool visible) {
            Name = name;
            _isEnabled = enable;
            _isVisible = visible;
        }

        public string Name { get; private set; }

        public bool IsEnabled {
            get { return _isEnabled; }
            // Set returns true only when the value actually changed. Only then do bound controls
            // re-query CanExecute.
            set { if (Set("IsEnabled", ref _isEnabled, value)) RaiseCanExecuteChanged(); }
        }

        public bool IsVisible {
            get { return _isVisible; }
            // Visibility does not affect CanExecute, so no CanExecuteChanged is raised here.
            set { Set("IsVisible", ref _isVisible, value); }
        }

        public bool IsChecked {
            get { return _isChecked; }
            set { Set("IsChecked", ref _isChecked, value); }
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The default depends only on IsEnabled. Overrides decide what Execute allows.
        /// </summary>
        public virtual bool CanExecute(object parameter) {
            return IsEnabled;
        }

        public void Execute(object parameter) {
            // CanExecute is checked again, so a call made directly on a disabled command does
            // nothing.
            if (CanExecute(parameter)) OnExecute(parameter);
        }

        protected abstract void OnExecute(object parameter);
    }

    public class RelayCommand : CommandBase {
        private readonly Action _action;

        public RelayCommand(string name, Action action, bool enable = true, bool visible = true) : base(name, enable, visible) {
            // A null action is rejected when the command is built, not when it runs.
            if (action == null) throw new ArgumentNullException("action");
            _action = action;
        }

        protected override void OnExecute(object parameter) {
            _action();
        }
    }

    public class RelayCommand<T> : CommandBase {
        private readonly Action<T> _action;

        public RelayCommand(string name, Action<T> action, bool enable = true, bool visible = true) : base(name, enable, visible) {
            if (action == null) throw new ArgumentNullException("action");
            _action = action;
        }

        protected override void OnExecute(object parameter) {
            // Null becomes default(T), so a value-type T gets its zero value. A parameter of
            // another type throws InvalidCastException.
            _action(parameter == null ? default(T) : (T)parameter);
        }
    }
}
