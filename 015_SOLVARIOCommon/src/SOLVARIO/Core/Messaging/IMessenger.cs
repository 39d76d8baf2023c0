/*
 * Key-based publish and subscribe contract: owners register callbacks, with or without a typed
 * payload, under string keys, and drop them per key or all at once.
 */
using System;

namespace SOLVARIO.Core.Messaging
{
    public interface IMessenger
    {
        void Subscribe<T>(object owner, string key, Action<T> callback);

        void Subscribe(object owner, string key, Action callback);

        void Unsubscribe(object owner, string key);

        void Unsubscribe(object owner);

        void Publish<T>(string key, T msg);

        void Publish(string key);
    }
}
