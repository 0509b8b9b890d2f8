namespace Dalriria.Core.Messenger
{
    using System;
    using System.Collections.Generic;

    public class MessageManager
    {
        public static readonly MessageManager Shared = new MessageManager();

        private readonly List<IMessageListener> _listeners = new List<IMessageListener>();

        public void AddListener(IMessageListener listener)
        {
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
        }

        /// <summary>
        /// Hands the message, on the caller's thread, to every listener whose ListenTo holds its
        /// name.
        /// </summary>
        public void SendMessage(JSMessage msg)
        {
            IMessageListener[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                if (Array.IndexOf(listener.ListenTo, msg.Name) >= 0)
                {
                    listener.ReceiveMessage(msg);
                }
            }
        }
    }
}
