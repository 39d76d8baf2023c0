/*
 * Wraps MvvmLight messenger Send and Register in two token scopes. One is the runtime context's
 * ThreadId, so a message reaches only recipients registered under the same thread token. The other
 * is the fixed token "global", for application-wide publish and subscribe. A sender and a receiver
 * must use the same scope to reach each other.
 */
using GalaSoft.MvvmLight.Messaging;
using System;

namespace SOLVARIO.Common
{
    public static class MessengerExtensions
    {
        public static void PublishInContext<T>(this IMessenger messenger, T content)
        {
            try
            {
                var token = PDRuntimeContext.Current.ThreadId; // for messages in thread   
                messenger.Send(content, token); 
            }
            catch(Exception exception)
            {
                // Send failures are logged, then rethrown with a bare throw so the original stack
                // trace is kept.
                PDLog.Error(exception);
                throw;
            }
        }
        
        /// <summary>
        /// The explicit context lets a caller publish into another context's thread scope.
        /// </summary>
        public static void PublishInContext<T>(this IMessenger messenger, PDRuntimeContext runtimeContext, T content)
        {
            try
            {
                var token = runtimeContext.ThreadId; // for messages in thread   
                messenger.Send(content, token);
            }
            catch (Exception exception)
            {
                PDLog.Error(exception);
                throw;
            }
        }

        public static void Publish<T>(this IMessenger messenger, T content)
        {
            try
            {
                var token = "global"; // global token for pubsub
                messenger.Send(content, token);
            }
            catch(Exception exception)
            {
                PDLog.Error(exception);
                throw;
            }
        }
        
        public static void SubscribeInContext<T>(this IMessenger messenger, Object recipient, Action<T> action)
        {
            var token = PDRuntimeContext.Current.ThreadId; // for messages in thread   
            // Registration is not wrapped in the log-and-rethrow handling used for sending.
            messenger.Register(recipient, token, action);
        }

        public static void Subscribe<T>(this IMessenger messenger, Object recipient, Action<T> action)
        {
            var token = "global"; // global token for pubsub   
            messenger.Register(recipient, token, action);
        }
    }
}
