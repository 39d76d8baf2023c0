using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using Se7enRedLines.Collections;
using Se7enRedLines.UI.Command;

namespace Se7enRedLines.UI.MVVM {
    /// <summary>
    /// Context handed to a navigation target: the values of the given object by name.
    /// </summary>
    public class NavigationContext : DataValueDictionary<object> {
        public NavigationContext(object data) : base(data) {
            Data = data;
        }

        public object Data { get; private set; }
    }

    /// <summary>
    /// Base view model: named commands, events and values that views bind to, the dispatcher of
    /// the thread that made it, a busy stack, and one-time initialization (design time apart).
    /// </summary>
    public abstract class ViewModel : ViewModelBase {
        private bool _isInitialized;
        private readonly List<string> _busy = new List<string>();

        protected ViewModel() {
            Dispatcher = Dispatcher.CurrentDispatcher;
            Commands = new ObservableDataValueDictionary<CommandBase>();
            Events = new ObservableDataValueDictionary<CommandBase>();
            Values = new ObservableDataValueDictionary<object>();
        }

        public Dispatcher Dispatcher { get; protected set; }
        public ObservableDataValueDictionary<CommandBase> Commands { get; private set; }
        public ObservableDataValueDictionary<CommandBase> Events { get; private set; }
        public ObservableDataValueDictionary<object> Values { get; private set; }

        public bool IsBusy { get { return _busy.Count > 0; } }
        public string BusyMessage { get { return _busy.Count > 0 ? _busy[_busy.Count - 1] : null; } }
        public bool IsBusyBlocking { get; private set; }

        /// <summary>Runs Initialize (or InitializeDesignTime in the designer) once.</summary>
        public void InitializeInternal() {
            if (_isInitialized) return;
            if (IsInDesignMode) InitializeDesignTime(); else Initialize();
            _isInitialized = true;
        }

        protected virtual void Initialize() { }
        protected virtual void InitializeDesignTime() { }

        protected CommandBase AddCommand(string name, Action command) {
            return AddCommand(name, command, true, true);
        }

        protected CommandBase AddCommand<T>(string name, Action<T> command) {
            return AddCommand(name, command, true, true);
        }

        protected CommandBase AddCommand(string name, Action command, bool enable, bool visible) {
            var cmd = new RelayCommand(name, command, enable, visible);
            Commands[name] = cmd;
            return cmd;
        }

        protected CommandBase AddCommand<T>(string name, Action<T> command, bool enable, bool visible) {
            var cmd = new RelayCommand<T>(name, command, enable, visible);
            Commands[name] = cmd;
            return cmd;
        }

        protected void RemoveCommand(string name) {
            Commands.Remove(name);
        }

        /// <summary>Sets the enabled and visible states of a command; a null argument leaves that state.</summary>
        protected void ChangeCommandState(string name, bool? enable = null, bool? visible = null) {
            CommandBase command;
            if (!Commands.TryGetValue(name, out command)) return;
            Action apply = () => {
                if (enable != null) command.IsEnabled = enable.Value;
                if (visible != null) command.IsVisible = visible.Value;
            };
            if (Dispatcher.CheckAccess()) apply(); else Dispatcher.BeginInvoke(apply);
        }

        protected CommandBase AddEvent(string name, Action handler) {
            var evt = new RelayCommand(name, handler);
            Events[name] = evt;
            return evt;
        }

        protected CommandBase AddEvent<T>(string name, Action<T> handler) {
            var evt = new RelayCommand<T>(name, handler);
            Events[name] = evt;
            return evt;
        }

        protected bool RemoveEvent(string name) {
            return Events.Remove(name);
        }

        public void SetValue<T>(string key, T value) {
            Values[key] = value;
        }

        public T GetValue<T>(string key) {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }

        public void PushBusy(string message, bool blocking = false, int progress = 0) {
            _busy.Add(message);
            IsBusyBlocking = blocking;
            RaiseBusyChanged();
        }

        public void PopBusy(string message) {
            int index = _busy.LastIndexOf(message);
            if (index >= 0) _busy.RemoveAt(index);
            if (_busy.Count == 0) IsBusyBlocking = false;
            RaiseBusyChanged();
        }

        private void RaiseBusyChanged() {
            RaisePropertyChanged("IsBusy");
            RaisePropertyChanged("BusyMessage");
            RaisePropertyChanged("IsBusyBlocking");
        }
    }

    public abstract class WindowViewModel : ViewModel {
        public WindowBase Window { get; internal set; }

        /// <summary>Asked before the window closes; false keeps it open.</summary>
        protected internal virtual bool OnClosing() { return true; }
        protected internal virtual void OnClosed() { }
    }

    public abstract class PageViewModel : ViewModel {
        public PageBase Page { get; internal set; }

        public virtual void OnNavigatedTo(object extraData = null) { }
        public virtual void OnNavigatingFrom(object extraData = null) { }
    }

    public abstract class UserControlViewModel : ViewModel {
        public UserControlBase Control { get; internal set; }
    }

    /// <summary>Window whose Model becomes its DataContext; the model is asked before closing.</summary>
    public class WindowBase : Window, GalaSoft.MvvmLight.ICleanup {
        private WindowViewModel _model;

        public WindowViewModel Model {
            get { return _model; }
            set {
                _model = value;
                if (value != null) {
                    value.Window = this;
                    DataContext = value;
                    value.InitializeInternal();
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            if (!e.Cancel && _model != null && !_model.OnClosing()) e.Cancel = true;
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            if (_model != null) _model.OnClosed();
        }

        public bool? ShowDialog(Window owner) {
            if (owner != null) Owner = owner;
            return ShowDialog();
        }

        public virtual void Cleanup() {
            if (_model != null) _model.Cleanup();
        }
    }

    public class PageBase : Page, GalaSoft.MvvmLight.ICleanup {
        private PageViewModel _model;

        public PageViewModel Model {
            get { return _model; }
            set {
                _model = value;
                if (value != null) {
                    value.Page = this;
                    DataContext = value;
                    value.InitializeInternal();
                }
            }
        }

        public virtual void Cleanup() {
            if (_model != null) _model.Cleanup();
        }
    }

    public class UserControlBase : UserControl, GalaSoft.MvvmLight.ICleanup {
        private UserControlViewModel _model;

        /// <summary>The control's root element (its content).</summary>
        public FrameworkElement RootElement { get { return Content as FrameworkElement; } }

        public UserControlViewModel Model {
            get { return _model; }
            set {
                _model = value;
                if (value != null) {
                    value.Control = this;
                    DataContext = value;
                    value.InitializeInternal();
                }
            }
        }

        public virtual void Cleanup() {
            if (_model != null) _model.Cleanup();
        }
    }
}
