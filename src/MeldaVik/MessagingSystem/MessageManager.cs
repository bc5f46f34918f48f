using System;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.MessagingSystem
{
    /// <summary>
    /// Queues messages from any thread and hands them to the handlers of their type when
    /// <see cref="Update"/> runs on the main thread (once a frame, called by AppManager).
    /// </summary>
    public static class MessageManager
    {
        public delegate bool MessageHandler(Message message);

        private static readonly Dictionary<Type, List<MessageHandler>> _handlers = new Dictionary<Type, List<MessageHandler>>();
        private static readonly List<Message> _queue = new List<Message>();

        public static void AddHandler(Type type, MessageHandler handler)
        {
            if (!_handlers.TryGetValue(type, out List<MessageHandler> list))
            {
                list = new List<MessageHandler>();
                _handlers.Add(type, list);
            }
            if (!list.Contains(handler))
            {
                list.Add(handler);
            }
        }

        public static void RemoveHandler(Type type, MessageHandler handler)
        {
            if (_handlers.TryGetValue(type, out List<MessageHandler> list))
            {
                list.Remove(handler);
            }
        }

        public static void AddMessage(Message message)
        {
            lock (_queue)
            {
                _queue.Add(message);
            }
        }

        /// <summary>
        /// Dispatches the messages queued before this call; messages added meanwhile wait for the next one.
        /// </summary>
        public static void Update()
        {
            Message[] batch;
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    return;
                }
                batch = _queue.ToArray();
                _queue.Clear();
            }

            foreach (Message message in batch)
            {
                try
                {
                    Dispatch(message);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        // A broadcast reaches every handler; any other message stops at the first handler that returns true.
        private static void Dispatch(Message message)
        {
            if (!_handlers.TryGetValue(message.GetType(), out List<MessageHandler> list))
            {
                return;
            }

            foreach (MessageHandler handler in list.ToArray())
            {
                if (list.Contains(handler) && handler(message) && !message.CanBroadcast)
                {
                    return;
                }
            }
        }
    }
}
