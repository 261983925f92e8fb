// Stand-in for the outside library Xamarin.CommunityToolkit (not served by NuGet here), written from its callers.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// A header that shows or hides the content below it when tapped. The content is built from
    /// <see cref="ContentTemplate"/> the first time it is shown.
    /// </summary>
    public class Expander : ContentView
    {
        /// <summary>Backs <see cref="Header"/>.</summary>
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));

        /// <summary>Backs <see cref="ContentTemplate"/>.</summary>
        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).OnContentTemplateChanged());

        /// <summary>Backs <see cref="IsExpanded"/>; binds two-way, so a tap reaches the view model.</summary>
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());

        private readonly StackLayout layout = new StackLayout { Spacing = 0 };

        private readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        private View expandedContent;

        /// <summary>Creates an expander, folded.</summary>
        public Expander()
        {
            headerTap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
            Content = layout;
        }

        /// <summary>Gets or sets the view that is always shown and toggles the content when tapped.</summary>
        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>Gets or sets the template of the content shown while expanded.</summary>
        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        /// <summary>Gets or sets whether the content is shown.</summary>
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        private void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(headerTap);
                layout.Children.Remove(oldHeader);
            }

            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(headerTap);
                layout.Children.Insert(0, newHeader);
            }
        }

        private void OnContentTemplateChanged()
        {
            if (expandedContent != null)
            {
                layout.Children.Remove(expandedContent);
                expandedContent = null;
            }

            UpdateContent();
        }

        /// <summary>Builds the content on first use and shows it only while expanded.</summary>
        private void UpdateContent()
        {
            if (IsExpanded && expandedContent == null && ContentTemplate != null)
            {
                DataTemplate template = ContentTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(BindingContext, this)
                    : ContentTemplate;
                object created = template?.CreateContent();
                expandedContent = created as View ?? (created as ViewCell)?.View;
                if (expandedContent != null)
                    layout.Children.Add(expandedContent);
            }

            if (expandedContent != null)
                expandedContent.IsVisible = IsExpanded;
        }
    }
}
