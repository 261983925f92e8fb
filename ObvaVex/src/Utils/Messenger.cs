using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Delivers messages to the recipients registered for the message type, on the sender's thread, in registration
    /// order. <see cref="Instance"/> is the application-wide messenger.
    /// </summary>
    public class Messenger
    {
        private readonly List<Registration> registrations = new List<Registration>();

        /// <summary>The application-wide messenger.</summary>
        public static Messenger Instance { get; } = new Messenger();

        /// <summary>Has <paramref name="action"/> called with each <typeparamref name="TMessage"/> sent.</summary>
        /// <param name="recipient">The owner of the registration, the key for <see cref="Unregister{TMessage}(object)"/>.</param>
        /// <param name="action">The handler.</param>
        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            if (recipient == null)
                throw new ArgumentNullException(nameof(recipient));
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            lock (registrations)
                registrations.Add(new Registration(recipient, typeof(TMessage), action));
        }

        /// <summary>Removes the registrations of <paramref name="recipient"/> for <typeparamref name="TMessage"/>.</summary>
        public void Unregister<TMessage>(object recipient)
        {
            lock (registrations)
                registrations.RemoveAll(item => ReferenceEquals(item.Recipient, recipient) && item.MessageType == typeof(TMessage));
        }

        /// <summary>Calls the handlers registered for <typeparamref name="TMessage"/> with <paramref name="message"/>.</summary>
        public void Send<TMessage>(TMessage message)
        {
            Registration[] targets;
            lock (registrations)
                targets = registrations.Where(item => item.MessageType == typeof(TMessage)).ToArray();
            foreach (Registration item in targets)
                ((Action<TMessage>)item.Action)(message);
        }

        private sealed class Registration
        {
            public readonly object Recipient;
            public readonly Type MessageType;
            public readonly Delegate Action;

            public Registration(object recipient, Type messageType, Delegate action)
            {
                Recipient = recipient;
                MessageType = messageType;
                Action = action;
            }
        }
    }
}
