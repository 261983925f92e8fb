using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Provides a callback awaiting capabilities.
    /// </summary>
    /// <typeparam name="TEventArgs"></typeparam>
    public class EventHandlerAwaiter<TEventArgs>
    {
        /// <summary>
        /// Gets the manual event.
        /// </summary>
        private ManualResetEvent ManualEvent { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHandlerAwaiter{TEventArgs}"/> class.
        /// </summary>
        /// <param name="attachEventHandler">Action used to attach event handler</param>
        /// <param name="detachEventHandler">Action used to detach event handler</param>
        /// <param name="actionToExecute">Action to execute an event has been occured</param>
        public EventHandlerAwaiter(Action<EventHandler<TEventArgs>> attachEventHandler, Action<EventHandler<TEventArgs>> detachEventHandler, Func<TEventArgs, Task> actionToExecute)
        {
            if(attachEventHandler == null) { throw new ArgumentNullException(nameof(attachEventHandler)); }
            if(detachEventHandler == null) { throw new ArgumentNullException(nameof(detachEventHandler)); }

            ManualEvent = new ManualResetEvent(false);

            async void eventHandlerCalled(object sender, TEventArgs args)
            {
                try
                {
                    await actionToExecute(args);
                }
                finally
                {
                    detachEventHandler(eventHandlerCalled);
                    ManualEvent.Set();
                }
            }

            try
            {
                attachEventHandler(eventHandlerCalled);
            }
            catch
            {
                detachEventHandler(eventHandlerCalled);
                ManualEvent.Set();
            }
        }

        /// <summary>
        /// Awaits the Event handler
        /// </summary>
        /// <returns></returns>
        public async Task WaitAsync() => await ManualEvent.WaitOneAsync();
    }
}
