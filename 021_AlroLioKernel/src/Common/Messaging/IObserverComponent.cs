using System;

namespace AlroLio.Kernel.Common.Messaging {
	/// <summary>
	/// Abstract component that is supposed to do polling.
	/// </summary>
	public interface IObserverComponent : ILifetimeObject, IDisposable {
		/// <summary>
		/// Update is a required method for a component to run. This is the method that the app will 
		/// call to run the component. It might process messages, or it might do other things.
		/// Update may also do nothing.
		/// </summary>
		void Update();
	}
}
