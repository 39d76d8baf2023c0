using System;
using System.Windows;
using System.Windows.Threading;
using SOLVARIO.Common;
using Se7enRedLines.UI;

namespace Bobasoft
{
    /// <summary>
    /// Property-change base of the older controls stack, on MvvmLight's ObservableObject.
    /// </summary>
    public class ObservableObject : GalaSoft.MvvmLight.ObservableObject
    {
        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            return Set(propertyName, ref field, value);
        }
    }

    /// <summary>
    /// Services of the current runtime context (main window or article thread).
    /// </summary>
    public static class IoC
    {
        public static T Resolve<T>()
        {
            return PDRuntimeContext.Current.IoC.Resolve<T>();
        }
    }
}

namespace Bobasoft.Presentation
{
    public static class ClientEnvironment
    {
        public static bool IsInDesignMode { get { return UIEnvironment.IsInDesignMode; } }
    }

    /// <summary>
    /// Posts work to the UI dispatcher (the application's, else the current thread's).
    /// </summary>
    public static class SmartDispatcher
    {
        public static void DispatchAsync(Action action)
        {
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(action);
        }
    }
}
