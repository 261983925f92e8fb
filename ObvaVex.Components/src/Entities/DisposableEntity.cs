using System;

namespace ObvaVex.Components.Entities
{
    /// <summary>
    /// Base entity implementing <see cref="IDisposable"/>: subclasses release their resources in <see cref="OnDispose"/>,
    /// which runs once, on the first call to <see cref="Dispose"/>.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public class DisposableEntity : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The object that subclasses lock on to guard their state.
        /// </summary>
        protected object SyncRoot { get; } = new object();

        /// <summary>
        /// Disposes this instance; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            OnDispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources held by this instance. Overrides call the base method.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}
