using System;

namespace AlroLio.Kernel.Common.Messaging {
    /// <summary>
    /// An object kept by LifetimeObjects for the life of the application and disposed at UnInitialize.
    /// </summary>
    public interface ILifetimeObject : IDisposable {
    }
}
