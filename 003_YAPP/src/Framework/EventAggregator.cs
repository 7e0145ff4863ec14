/*
 * Type-keyed publish/subscribe hub. Subscribe stores a Subscription in a list kept per message
 * type. Publish calls the action of every subscription stored under that type. Keys come from the
 * generic type argument, so a message published through a base type reaches only subscribers of
 * that base type. The dictionary and lists are used without locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace YAPP.Framework
{
    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// Each list holds only ISubscription&lt;T&gt; for its key type T, which is what lets
        /// Publish cast the items back.
        /// </summary>
        private readonly IDictionary<Type, System.Collections.IList> _subscriptions = new Dictionary<Type, System.Collections.IList>();

        public void Publish<TMessage>(TMessage message) where TMessage : IMessage
        {
            if (message == null)
                throw new ArgumentNullException("message");

            // The static type argument decides delivery, not message.GetType(); publishing a
            // derived message as its base type skips subscribers of the derived type.
            var messageType = typeof(TMessage);

            if (_subscriptions.ContainsKey(messageType))
            {
                // Delivery runs over a copy, so a handler can subscribe or unsubscribe during
                // Publish without breaking the enumeration of the stored list.
                var subscriptions = new List<ISubscription<TMessage>>(_subscriptions[messageType].Cast<ISubscription<TMessage>>());

                foreach (var subscription in subscriptions)
                {
                    subscription.Action(message);
                }
            }
        }

        public ISubscription<TMessage> Subscribe<TMessage>(Action<TMessage> action) where TMessage : IMessage
        {
            var messageType = typeof(TMessage);
            var subscription = new Subscription<TMessage>(this, action);

            if (_subscriptions.ContainsKey(messageType))
            {
                _subscriptions[messageType].Add(subscription);
            }
            else
            {
                // The list for a type is created on its first subscription; lists that become
                // empty after UnSubscribe stay in the dictionary.
                _subscriptions.Add(messageType, new List<ISubscription<TMessage>> { subscription });
            }

            return subscription;
        }

        public void UnSubscribe<TMessage>(ISubscription<TMessage> subscription) where TMessage : IMessage
        {
            var messageType = typeof(TMessage);

            if (_subscriptions.ContainsKey(messageType))
            {
                // Removing a subscription that is not in the list is a no-op, because List.Remove
                // just returns false.
                _subscriptions[messageType].Remove(subscription);
            }
        }

        public void ClearAllSubscriptions()
        {
            ClearAllSubscriptions(null);
        }
        public void ClearAllSubscriptions(Type[] exceptMessages)
        {
            // Iterates a copy because removing entries from a dictionary while enumerating it
            // throws.
            foreach(var kvp in new Dictionary<Type, System.Collections.IList>(_subscriptions))
            {
                bool remove = true;
                // A null array means nothing is exempt, so every message type loses its
                // subscriptions.
                if (exceptMessages != null)
                {
                    remove = !exceptMessages.Contains(kvp.Key);
                }

                if (remove)
                {
                    // This removes the key/value pair, which matches because both key and list
                    // come from the copy of the current contents.
                    _subscriptions.Remove(kvp);
                }
            }
        }
    }
}
