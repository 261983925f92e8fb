/*
 * Bindable name and value pair that raises change notifications through SetProperty whenever
 * either property is set.
 */
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.Red
{
    public class RedSection : NotificableEntity
    {
        private object value;
        public object Value { get => value; set => SetProperty(ref this.value, value); }

        private string name;
        public string Name { get => name; set => SetProperty(ref name, value); }

        public RedSection(string name) => Name = name;
    }
}
