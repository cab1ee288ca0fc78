// Stand-in for MAUI's MessagingCenter, which MAUI 10 made internal: a message sent reaches the
// subscribers of that name whose sender and argument types match, on the sender's thread; a
// subscription does not keep its subscriber alive.
namespace Microsoft.Maui.Controls
{
    public static class MessagingCenter
    {
        sealed record Subscription(WeakReference Subscriber, object Source, Delegate Callback, System.Reflection.MethodInfo Method, WeakReference Target);

        static readonly Dictionary<(string Message, Type Sender, Type Args), List<Subscription>> subscriptions = new();
        static readonly object gate = new();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class =>
            Deliver(message, typeof(TSender), typeof(TArgs), sender, args);

        public static void Send<TSender>(TSender sender, string message) where TSender : class =>
            Deliver(message, typeof(TSender), null, sender, null);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
            Add(message, typeof(TSender), typeof(TArgs), subscriber, source, callback);

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
            Add(message, typeof(TSender), null, subscriber, source, callback);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class =>
            Remove(message, typeof(TSender), typeof(TArgs), subscriber);

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class =>
            Remove(message, typeof(TSender), null, subscriber);

        static void Add(string message, Type sender, Type args, object subscriber, object source, Delegate callback)
        {
            ArgumentNullException.ThrowIfNull(subscriber);
            // A callback on the subscriber itself is held weakly; a closure is held as it is.
            var onSubscriber = callback.Target == subscriber;
            var subscription = new Subscription(new WeakReference(subscriber), source, onSubscriber ? null : callback,
                callback.Method, onSubscriber ? new WeakReference(subscriber) : null);
            lock (gate)
            {
                var key = (message, sender, args);
                if (!subscriptions.TryGetValue(key, out var list))
                {
                    subscriptions[key] = list = new();
                }

                list.Add(subscription);
            }
        }

        static void Remove(string message, Type sender, Type args, object subscriber)
        {
            lock (gate)
            {
                if (subscriptions.TryGetValue((message, sender, args), out var list))
                {
                    list.RemoveAll(s => !s.Subscriber.IsAlive || s.Subscriber.Target == subscriber);
                }
            }
        }

        static void Deliver(string message, Type senderType, Type argsType, object sender, object args)
        {
            List<Subscription> targets;
            lock (gate)
            {
                if (!subscriptions.TryGetValue((message, senderType, argsType), out var list))
                {
                    return;
                }

                list.RemoveAll(s => !s.Subscriber.IsAlive);
                targets = list.ToList();
            }

            foreach (var subscription in targets)
            {
                if (subscription.Source != null && subscription.Source != sender)
                {
                    continue;
                }

                // Skipped if it was unsubscribed while earlier callbacks ran.
                lock (gate)
                {
                    if (!subscriptions[(message, senderType, argsType)].Contains(subscription))
                    {
                        continue;
                    }
                }

                var parameters = argsType == null ? new[] { sender } : new[] { sender, args };
                try
                {
                    if (subscription.Callback != null)
                    {
                        subscription.Callback.DynamicInvoke(parameters);
                    }
                    else if (subscription.Target.Target is { } target)
                    {
                        subscription.Method.Invoke(target, parameters);
                    }
                }
                catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(ex.InnerException);
                }
            }
        }
    }
}
