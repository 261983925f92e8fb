using System.Collections;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.CustomControls
{
    /// <summary>
    /// A text entry with a list of suggestions under it; tapping a suggestion puts it in the entry.
    /// </summary>
    public class ComboBox : StackLayout
    {
        /// <summary>The suggestions property.</summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ComboBox), propertyChanged: (b, o, n) => ((ComboBox)b).list.ItemsSource = (IEnumerable)n);

        /// <summary>The chosen item property.</summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ComboBox), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>The text property.</summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ComboBox), defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ComboBox)b).entry.Text = (string)n);

        private readonly Entry entry = new Entry();
        private readonly ListView list = new ListView { HeightRequest = 200 };

        /// <summary>Raised when the text of the entry changes.</summary>
        public event System.EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Creates the entry and its suggestion list.
        /// </summary>
        public ComboBox()
        {
            entry.TextChanged += (sender, e) =>
            {
                Text = e.NewTextValue;
                TextChanged?.Invoke(this, e);
            };
            list.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;
                SelectedItem = e.SelectedItem;
                entry.Text = e.SelectedItem.ToString();
            };
            Children.Add(entry);
            Children.Add(list);
        }

        /// <summary>The suggestions.</summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>The suggestion last chosen.</summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>The text of the entry.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
