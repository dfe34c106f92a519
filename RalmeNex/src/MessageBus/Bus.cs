/*
 * Routes messages of one type T to their subscribers. Instance hands out one lazily created bus
 * per T, and SendMessage wraps the payload in BusEventArgs<T> and runs the handlers synchronously
 * on the caller's thread. It does nothing when no handler is attached.
 */
using System;

namespace RalmeNex.MessageBus
{
    public class Bus<T>
    {
        /// <summary>
        /// Static fields exist once per closed generic type, so Bus&lt;A&gt; and Bus&lt;B&gt; keep
        /// separate instances, locks and subscriber lists.
        /// </summary>
        private static Bus<T> _instance = null;
        private static readonly object _lock = new object();

        protected Bus() { }
        public static Bus<T> Instance {
            get {
                lock (_lock) {
                    if (_instance == null) {
                        _instance = new Bus<T>();
                    }
                    return _instance;
                }
            }
        }

        public event EventHandler<BusEventArgs<T>> MessageRecieved;

        public void SendMessage(object sender, T Message) {
            if (MessageRecieved != null) {
                MessageRecieved(sender, new BusEventArgs<T>(Message));
            }
        }
    }

    public class BusEventArgs<T> : EventArgs {

        private T _message;

        public BusEventArgs(T Message) {
            _message = Message;
        }
        public T Message => _message;
    }
}
