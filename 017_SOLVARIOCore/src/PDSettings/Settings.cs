using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace SOLVARIO.Core.PDSettings
{
    /// <summary>A group of application settings (one AppSettings class).</summary>
    public interface ISettings
    {
    }

    public interface ISettingsManager
    {
        T Get<T>() where T : ISettings, new();
    }

    /// <summary>Keeps one instance of each settings group for the process, made with its defaults.</summary>
    public class SettingsManager : ISettingsManager
    {
        private readonly Dictionary<Type, ISettings> _settings = new Dictionary<Type, ISettings>();

        public T Get<T>() where T : ISettings, new()
        {
            // With the lock, concurrent first calls for a type create only one instance.
            lock (_settings)
            {
                ISettings settings;
                if (!_settings.TryGetValue(typeof(T), out settings))
                    _settings[typeof(T)] = settings = new T();
                // The cast always holds, because the entry is keyed by typeof(T).
                return (T)settings;
            }
        }
    }

    /// <summary>A global hotkey of an operation: key plus Ctrl, Alt and Shift.</summary>
    [Serializable]
    public class Hotkey
    {
        public Hotkey()
        {
        }

        public Hotkey(string operation, Key key, bool control, bool alt, bool shift)
        {
            Operation = operation;
            Key = key;
            Control = control;
            Alt = alt;
            Shift = shift;
        }

        public string Operation { get; set; }
        public Key Key { get; set; }
        public bool Control { get; set; }
        public bool Alt { get; set; }
        public bool Shift { get; set; }
    }
}

namespace SOLVARIO.Core.PDSettings.Accounts
{
    /// <summary>
    /// Values run from 0 in declaration order. Inserting or reordering members renumbers those
    /// after it.
    /// </summary>
    public enum AccountType
    {
        Remote,
        StorageOutput,
        PrimaryOutput,
        Remote_Output,
        DitaOutput
    }

    public enum AccountProvider
    {
        Confluence,
        Dropbox,
        EasyDita,
        Email,
        Ftp,
        ImageShack,
        WebDav
    }

    public interface IAccount
    {
        Guid Id { get; set; }
        AccountType Type { get; }
        AccountProvider AccountProvider { get; }
    }
}
