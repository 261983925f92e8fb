using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.Http
{
    /// <summary>
    /// One value that an HTTP manager reads from or writes to a remote server (a metric, a channel, a variable):
    /// its name there and its last value. Watches listen to <see cref="Value"/> through PropertyChanged.
    /// </summary>
    public class HttpSection : NotificableEntity
    {
        private object value;
        private string name;

        /// <summary>
        /// The value as the server gave it (null when empty or not read yet). Each assignment raises PropertyChanged,
        /// also when the value is the same, so that the watch sees every read.
        /// </summary>
        public object Value
        {
            get => value;
            set
            {
                OnPropertyChanging();
                this.value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The name the server knows the value by.
        /// </summary>
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public HttpSection(string name)
        {
            Name = name;
        }
    }
}
