// Stand-in for Prism.Core's event aggregator (Prism.Events): one event object per event type,
// subscribers called on the publisher's thread in subscription order. As in Prism's default
// subscription, a subscriber's target is held weakly, so a collected subscriber is dropped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Events
{
    public partial interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public partial class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                    _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    public partial class SubscriptionToken
    {
    }

    public abstract partial class EventBase
    {
        private sealed class Subscription
        {
            /// <summary>
            /// Tokens carry nothing in this stub, whereas Prism's SubscriptionToken is IDisposable
            /// and disposing it removes the subscription.
            /// </summary>
            public SubscriptionToken Token = new SubscriptionToken();
            public Delegate Strong;
            public WeakReference Target;
            public MethodInfo Method;
            public Type Type;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        protected SubscriptionToken Add(Delegate action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var s = action.Target == null
                ? new Subscription { Strong = action }
                : new Subscription { Target = new WeakReference(action.Target), Method = action.Method, Type = action.GetType() };
            lock (_subscriptions) _subscriptions.Add(s);
            return s.Token;
        }

        protected void Remove(Delegate action)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Strong != null ? s.Strong.Equals(action)
                    : s.Method == action.Method && ReferenceEquals(s.Target.Target, action.Target));
        }

        /// <summary>The live subscribers at this moment; collected ones are removed.</summary>
        protected List<Delegate> Live()
        {
            var live = new List<Delegate>();
            lock (_subscriptions)
            {
                foreach (var s in _subscriptions.ToList())
                {
                    if (s.Strong != null) { live.Add(s.Strong); continue; }
                    var target = s.Target.Target;
                    if (target == null) _subscriptions.Remove(s);
                    else live.Add(Delegate.CreateDelegate(s.Type, target, s.Method));
                }
            }
            return live;
        }
    }

    public partial class PubSubEvent : EventBase
    {
        /// <summary>
        /// Only the weakly held, publisher-thread subscription exists here; Prism's Subscribe also
        /// has overloads taking a ThreadOption, a keepSubscriberReferenceAlive flag and a filter.
        /// </summary>
        public SubscriptionToken Subscribe(Action action) => Add(action);
        public void Unsubscribe(Action subscriber) => Remove(subscriber);
        public void Publish()
        {
            foreach (Action a in Live()) a();
        }
    }

    public partial class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Add(action);
        public void Unsubscribe(Action<TPayload> subscriber) => Remove(subscriber);
        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> a in Live()) a(payload);
        }
    }
}
