// Stand-in for MAUI's MessagingCenter, which is internal since MAUI 10: a public type of the same name in a
// referenced assembly, which the app's calls bind to. Subscriptions are found by message, sender type and
// argument type; a source, when given, only lets that sender through. Subscribers are held weakly, so a
// collected page no longer receives messages.
using System.Reflection;

namespace Microsoft.Maui.Controls
{
    public static class MessagingCenter
    {
        private sealed class Subscription
        {
            public WeakReference Subscriber;
            public WeakReference Target;
            public MethodInfo Method;
            public Delegate Strong;
            public Func<object, bool> Filter;

            public bool Invoke(object sender, object args)
            {
                if (!Subscriber.IsAlive)
                    return false;
                if (!Filter(sender))
                    return true;
                object[] parameters = args == NoArgs ? new[] { sender } : new[] { sender, args };
                if (Strong != null)
                    Strong.DynamicInvoke(parameters);
                else
                {
                    var target = Target?.Target;
                    if (Target != null && target == null)
                        return false;
                    Method.Invoke(target, parameters);
                }
                return true;
            }
        }

        private static readonly object NoArgs = new();
        private static readonly Dictionary<(string, Type, Type), List<Subscription>> subscriptions = new();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Deliver(message, typeof(TSender), typeof(TArgs), sender, args);

        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Deliver(message, typeof(TSender), null, sender, NoArgs);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), callback, source);

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, callback, source);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), null);

        private static void Add(object subscriber, string message, Type senderType, Type argsType, Delegate callback, object source)
        {
            // A null message is not checked here, unlike MAUI's MessagingCenter, which throws
            // ArgumentNullException for it; here null simply becomes part of the lookup key, and
            // Send with a null message reaches subscribers of null.
            ArgumentNullException.ThrowIfNull(subscriber);
            ArgumentNullException.ThrowIfNull(callback);
            var subscription = new Subscription
            {
                Subscriber = new WeakReference(subscriber),
                Filter = sender => source == null || ReferenceEquals(sender, source)
            };
            if (callback.Target == subscriber)
            {
                subscription.Target = new WeakReference(callback.Target);
                subscription.Method = callback.Method;
            }
            else
                subscription.Strong = callback;

            lock (subscriptions)
            {
                var key = (message, senderType, argsType);
                if (!subscriptions.TryGetValue(key, out var list))
                    subscriptions[key] = list = new List<Subscription>();
                list.Add(subscription);
            }
        }

        private static void Remove(object subscriber, string message, Type senderType, Type argsType)
        {
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue((message, senderType, argsType), out var list))
                    list.RemoveAll(s => !s.Subscriber.IsAlive || s.Subscriber.Target == subscriber);
            }
        }

        private static void Deliver(string message, Type senderType, Type argsType, object sender, object args)
        {
            List<Subscription> list;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue((message, senderType, argsType), out var found))
                    return;
                list = found.ToList();
            }
            foreach (var subscription in list)
            {
                bool alive;
                try
                {
                    alive = subscription.Invoke(sender, args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                if (!alive)
                    lock (subscriptions)
                        RemoveDead(message, senderType, argsType, subscription);
            }
        }

        private static void RemoveDead(string message, Type senderType, Type argsType, Subscription subscription)
        {
            if (subscriptions.TryGetValue((message, senderType, argsType), out var list))
                list.Remove(subscription);
        }
    }
}
