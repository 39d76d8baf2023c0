/*
 * Base user control that keeps named commands and event handlers in two observable dictionaries,
 * each entry a RelayCommand built from a delegate. Subclasses register entries in an Initialize
 * override, which InitializeInternal runs at most once per instance. Later changes to a command's
 * state go through ChangeCommandState by name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Bobasoft;
using Se7enRedLines.Collections;
using Se7enRedLines.UI.Command;
using Bobasoft.Presentation;

namespace SOLVARIO.Controls
{
	public class MVVMUserControl : UserControl
	{
		public MVVMUserControl()
		{
			Commands = new ObservableDataValueDictionary<CommandBase>();
			Events = new ObservableDataValueDictionary<CommandBase>();
		}
		
		bool _isInitialized;

		public ObservableDataValueDictionary<CommandBase> Commands { get; protected set; }
		public ObservableDataValueDictionary<CommandBase> Events { get; protected set; }

		/// <summary>
		/// The flag is set only after Initialize returns, so if Initialize throws, a later call
		/// runs it again.
		/// </summary>
		public void InitializeInternal()
		{
			if (!_isInitialized){
				Initialize();
				_isInitialized = true;
			}
		}

		protected virtual void Initialize()
		{
			
		}

		protected virtual CommandBase AddCommand(string name, Action command)
		{
			return AddCommand(name, command, true, true);
		}

		protected virtual CommandBase AddCommand<T>(string name, Action<T> command)
		{
			return AddCommand(name, command, true, true);
		}

		/// <summary>
		/// Entries are keyed by name, and ChangeCommandState and RemoveCommand later use that same
		/// name to find this command.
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
		/// A null argument leaves that flag as it is. With both arguments null, or with a name that
		/// is not registered, nothing happens. The command is looked up now, but its flags are set
		/// inside the action handed to SmartDispatcher.DispatchAsync.
		/// </summary>
		protected virtual void ChangeCommandState(string name, bool? enable = null, bool? visible = null)
		{
			if ((enable != null) || (visible != null))
			{
				if (Commands.ContainsKey(name))
				{
					var cmd = Commands[name];
					SmartDispatcher.DispatchAsync(() =>
					{
						if (enable != null)
							cmd.IsEnabled = enable.Value;

						if (visible != null)
							cmd.IsVisible = visible.Value;
					});
				}
			}
		}

		protected virtual void RemoveCommand(string name)
		{
			Commands.Remove(name);
		}

		#region Events

		protected virtual CommandBase AddEvent(string name, Action handler)
		{
			var cmd = new RelayCommand(name, handler);
			Events.Add(name, cmd);
			return cmd;
		}

		protected virtual CommandBase AddEvent<T>(string name, Action<T> handler)
		{
			var cmd = new RelayCommand<T>(name, handler);
			Events.Add(name, cmd);
			return cmd;
		}

		protected virtual bool RemoveEvent(string name)
		{
			return Events.Remove(name);
		}
		
		#endregion
	}
}
