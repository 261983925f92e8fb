/*
 * A named, untyped value holder that raises change notifications through
 * NotificableEntity.SetProperty.
 */
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public class WelsaliaSection : NotificableEntity
    {
        private object value;
        private string name;

        public object Value
        {
            get => value;
            set => SetProperty(ref this.value, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public WelsaliaSection(string name)
        {
            // The name goes through the setter, so setting it here also passes through
            // SetProperty.
            Name = name;
        }
    }
}
