/*
 * Filters the test page's combo box as the user types. On every text change, the box's items are
 * replaced by the view model's items that contain the typed text, ignoring case, in sorted order.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.CustomControls;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/TestView.xaml")]
    public partial class TestView : InitContentPage
    {
        /// <summary>
        /// This is null when the binding context is not a TestViewModel, so the filter below needs
        /// the context already set.
        /// </summary>
        private TestViewModel ViewModel => BindingContext as TestViewModel;
        protected readonly IDispatcherService DispatcherService = IoC.Instance.Resolve<IDispatcherService>();

        public TestView()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            // Continue with page creation
            if (BindingContext == null)
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
            else
                base.OnAppearing();
        }

        private void ComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: items Pump, Valve and pipe with text "p" give pipe, Pump. A null
            // NewTextValue counts as empty, which every item contains, so the whole list comes
            // back sorted.
            if (sender is ComboBox combobox)
                combobox.ItemsSource = ViewModel.ItemsSource.Where(x => x.ToLower().Contains((e?.NewTextValue ?? string.Empty).ToLower()))
                                                            .OrderBy(x => x)
                                                            .ToList();
        }
    }
}
