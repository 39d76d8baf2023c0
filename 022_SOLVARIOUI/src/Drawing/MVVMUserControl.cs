using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using Se7enRedLines;
using Se7enRedLines.Collections;
using Se7enRedLines.UI.Command;

namespace SOLVARIO.UI.Drawing
{
    /// <summary>
    /// Базовый класс для UserControl, реализующий методы, связанные с концепцией <see href="http://en.wikipedia.org/wiki/MVVM">MVVM</see>.
    /// </summary>
    public class MVVMUserControl : UserControl
    {
        // Поля
        private bool _isInitialized;

        /// <summary>
        /// Both dictionaries are created here so that subclasses can register commands and events
        /// from Initialize.
        /// </summary>
        public MVVMUserControl()
        {
            Commands = new ObservableDataValueDictionary<CommandBase>();
            Events = new ObservableDataValueDictionary<CommandBase>();
        }

        #region Properties

        public ObservableDataValueDictionary<CommandBase> Commands { get; protected set; }
        public ObservableDataValueDictionary<CommandBase> Events { get; protected set; }

        #endregion

        #region Methods

        /// <summary>
        /// Инициализирует пользовательский элемент управления.
        /// </summary>
        public void InitializeInternal()
        {
            // Выполняем инициализациюю, если она ранее не выполнялась.
            if (!_isInitialized)
            {
                // Initialize runs at most once per instance. The flag is set only after Initialize
                // returns, so if it throws, the next InitializeInternal call runs it again.
                Initialize();
                _isInitialized = true;
            }
        }
        // Виртуальные методы
        protected virtual void Initialize()
        { }

        /// <summary>
        /// Shorthand that registers the command as enabled and visible.
        /// </summary>
        protected virtual CommandBase AddCommand(string name, Action command)
        {
            return AddCommand(name, command, true, true);
        }
        protected virtual CommandBase AddCommand<T>(string name, Action<T> command)
        {
            return AddCommand(name, command, true, true);
        }
        /// <summary>
        /// The name serves as the command's name and as its key in Commands.
        /// </summary>
        protected virtual CommandBase AddCommand(string name, Action command, bool enable, bool visible)
        {
            var cmd = new RelayCommand(name, command, enable, visible);
            Commands.Add(name, cmd);
            return cmd;
        }
        protected virtual CommandBase AddCommand<T>(string name, Action<T> command, bool enable, bool visible)
        {
            var cmd = new RelayCommand<T>(name, command, enable, visible);
            Commands.Add(name, cmd);
            return cmd;
        }
        /// <summary>
        /// Выполняет установку состояний доступности и видимости команды.
        /// Если какой-то из аргументов не задан, то данный параметр не меняется.
        /// </summary>
        /// <param name="name">Имя команды.</param>
        /// <param name="enable">состояние доступности команды.</param>
        /// <param name="visible">состояние видимости команды.</param>
        protected virtual void ChangeCommandState(string name, bool? enable = null, bool? visible = null)
        {
			// If both arguments are null, nothing is queued.
			if (enable != null || visible != null)
			{
				// Выполняем, если присутствует заданная команда.
				if (Commands.ContainsKey(name))
				{
					// A name that is not in Commands is ignored without error.
					CommandBase command = this.Commands[name];
					// The change is queued to the UI dispatcher through RunAsync, so the new state
					// is not yet applied when this method returns.
					DispatcherHelper.RunAsync(new Action(() =>
						{
							// Выполняем установку состояния доступности команды.
							if (enable != null)
							{
								command.IsEnabled = (bool)enable;
							}
							// Выполняем установку состояния видимости команды.
							if (visible != null)
							{
								command.IsVisible = (bool)visible;
							}
						}));
				}
			}
        }

        protected virtual void RemoveCommand(string name)
        {
            Commands.Remove(name);
        }

        /// <summary>
        /// Events are RelayCommands too, but they are registered without the enable and visible
        /// flags.
        /// </summary>
        protected virtual CommandBase AddEvent(string name, Action handler)
        {
            var evt = new RelayCommand(name, handler);
            Events.Add(name, evt);
            return evt;
        }
        protected virtual CommandBase AddEvent<T>(string name, Action<T> handler)
        {
            var evt = new RelayCommand<T>(name, handler);
            Events.Add(name, evt);
            return evt;
        }
        protected virtual bool RemoveEvent(string name)
        {
            return Events.Remove(name);
        }
        #endregion
    }
}
