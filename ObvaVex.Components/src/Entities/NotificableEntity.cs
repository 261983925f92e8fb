/*
 * Gives data objects property setters that report each real change to listeners in two phases,
 * before and after the write, plus an optional coarser "modified" signal. A setter passes its
 * backing field by reference to SetProperty, which compares the values, raises PropertyChanging,
 * writes the field, then raises PropertyChanged. SetPropertyModified wraps that path and adds
 * Modified only when a write actually happened. CallerMemberName fills in the calling property's
 * name, so setters need not pass it. All events run synchronously on the calling thread, in that
 * fixed order.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvaVex.Components.Entities
{
    /// <summary>
    /// An entity class that implements <see cref="INotifyPropertyChanging"/> and <see cref="INotifyPropertyChanged"/>.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.Entities.DisposableEntity" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanging" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    public class NotificableEntity : DisposableEntity, INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Event fired when the entity is modified.
        /// </summary>
        public event EventHandler Modified;
        /// <summary>
        /// Raises the event <see cref="Modified"/>.
        /// </summary>
        protected virtual void OnModified()
        {
            // With no subscribers nothing happens; handlers receive EventArgs.Empty, so they learn
            // only that something changed, not which property.
            Modified?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Event fired when a property is about to change.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Raises the event <see cref="PropertyChanging"/>.
        /// </summary>
        /// <param name="propertyName">Name of the property changing.</param>
        public virtual void OnPropertyChanging([CallerMemberName] string propertyName = "")
        {
            // The event is raised while the backing field still holds the old value, so handlers
            // reading the property see the value before the edit.
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }
        
        /// <summary>
        /// Event fired when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event <see cref="PropertyChanged"/>.
        /// </summary>
        /// <param name="propertyName">Name of the property changed.</param>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Sets the given property.
        /// If the property changes, the events <see cref="PropertyChanging"/> and <see cref="PropertyChanged"/> are fired.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="oldValue">Old value of the property - reference to the backing field.</param>
        /// <param name="newValue">New value to assign.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns><c>true</c> if the property has changed; otherwise, <c>false</c></returns>
        protected virtual bool SetProperty<T>(ref T oldValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            // object.Equals treats two nulls as equal and null versus non-null as a change; value
            // types are boxed and compared by their Equals, so assigning 5 over 5 returns false
            // and raises no events.
            if (object.Equals(oldValue, newValue))
                return false;

            // If a PropertyChanging handler throws, the assignment below is skipped and the field
            // keeps its old value.
            OnPropertyChanging(propertyName);

            oldValue = newValue;

            // The field already holds the new value here, so PropertyChanged handlers read the
            // updated state.
            OnPropertyChanged(propertyName);

            return true;
        }
        /// <summary>
        /// Sets the given property.
        /// If the property changes, the event <see cref="Modified"/> is fired.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="oldValue">Old value of the property - reference to the backing field.</param>
        /// <param name="newValue">New value to assign.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns><c>true</c> if the property has changed; otherwise, <c>false</c></returns>
        protected virtual bool SetPropertyModified<T>(ref T oldValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (SetProperty(ref oldValue, newValue, propertyName))
            {
                // Modified fires only after all PropertyChanged handlers have run, and never for
                // an assignment of an equal value.
                OnModified();
                return true;
            }
            return false;
        }
    }
}
