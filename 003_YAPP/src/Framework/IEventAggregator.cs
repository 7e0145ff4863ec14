/*
 * Declares a publish/subscribe contract over the Remoting IMessage interface. A subscriber
 * registers one Action per message type and gets back a subscription object, which it hands to
 * UnSubscribe later. Subscription is a plain holder that pairs the callback with the aggregator
 * that issued it.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace YAPP.Framework
{
    public interface IEventAggregator
    {
        void Publish<TMessage>(TMessage message) where TMessage : IMessage;
        ISubscription<TMessage> Subscribe<TMessage>(Action<TMessage> action) where TMessage : IMessage;
        void UnSubscribe<TMessage>(ISubscription<TMessage> subscription) where TMessage : IMessage;
        void ClearAllSubscriptions();
        void ClearAllSubscriptions(Type[] exceptMessages);
    }

    public interface ISubscription<TMessage> where TMessage : IMessage
    {
        Action<TMessage> Action { get; }
    }

    public class Subscription<TMessage> : ISubscription<TMessage> where TMessage : IMessage
    {
        public Subscription(IEventAggregator eventAggregator, Action<TMessage> action)
        {
            EventAggregator = eventAggregator;
            Action = action;
        }

        public IEventAggregator EventAggregator { get; private set; }
        public Action<TMessage> Action { get; private set; }
    }
}
