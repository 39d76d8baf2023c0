using System;
using System.Collections.Generic;
using System.Linq;

namespace Se7enRedLines.IoC {
    /// <summary>
    /// Container of services by type and optional name; unregistered concrete types are built with
    /// their widest public constructor, its parameters resolved from the container.
    /// </summary>
    public class IoCContainer {
        private readonly Dictionary<string, Func<object>> _factories = new Dictionary<string, Func<object>>();

        private static string Key(Type type, string name) {
            return type.FullName + "|" + name;
        }

        public void Register<TInterface, TImplementation>(Lifetime lifetime = Lifetime.Singleton, string name = null) where TImplementation : TInterface {
            Func<object> create = () => Create(typeof(TImplementation));
            if (lifetime == Lifetime.Singleton) {
                var lazy = new Lazy<object>(create);
                create = () => lazy.Value;
            }
            lock (_factories) _factories[Key(typeof(TInterface), name)] = create;
        }

        public void Register<T>(T instance, string name = null) {
            lock (_factories) _factories[Key(typeof(T), name)] = () => instance;
        }

        public bool IsRegistered<T>(string name = null) {
            lock (_factories) return _factories.ContainsKey(Key(typeof(T), name));
        }

        public T Resolve<T>(string name = null) {
            return (T)Resolve(typeof(T), name);
        }

        public object Resolve(Type type, string name = null) {
            Func<object> factory;
            lock (_factories) _factories.TryGetValue(Key(type, name), out factory);
            if (factory != null) return factory();
            if (type.IsAbstract || type.IsInterface || name != null)
                throw new InvalidOperationException("No registration for " + type.FullName + (name == null ? "" : " (" + name + ")"));
            return Create(type);
        }

        private object Create(Type type) {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null) return Activator.CreateInstance(type);
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
