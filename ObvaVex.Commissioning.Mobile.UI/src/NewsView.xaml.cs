/*
 * Lists news items and categories and passes taps on them to their adapters. It tells the view
 * model to load when the page appears, and switches an item to its error state when its image
 * fails to load.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using FFImageLoading.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsView : OptionMenuContentPage
    {
        bool isPerformingNewsAction = false;
        bool isPerformingCategoryAction = false;

        public NewsViewModel ViewModel => BindingContext as NewsViewModel;

        public NewsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (BindingContext is null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            base.OnAppearing();
            // Lets the view model load or refresh its lists each time the page is shown.
            this.ViewModel?.OnAppear();
        }

        void TapGestureRecognizer_News(object sender, System.EventArgs e)
        {
            // Only taps on a news adapter act. The flag is cleared as soon as OnClick returns, so
            // it blocks only a tap that arrives while OnClick is still running.
            if ((sender as VisualElement)?.BindingContext is NewsViewModel.NewsAdapter item && !this.isPerformingNewsAction)
            {
                isPerformingNewsAction = true;
                item?.OnClick();
                isPerformingNewsAction = false;
            }
        }

        void TapGestureRecognizer_Category(object sender, EventArgs e)
        {
            if ((sender as VisualElement)?.BindingContext is NewsViewModel.NewsCategoryAdapter item && !this.isPerformingCategoryAction)
            {
                isPerformingCategoryAction = true;
                item?.OnClick();
                isPerformingCategoryAction = false;
            }
        }

        /// <summary>
        /// When an image fails to load, the item shows its error view and hides the image, unless
        /// it is already showing the placeholder.
        /// </summary>
        void CachedImage_Error(object sender, CachedImageEvents.ErrorEventArgs e)
        {
            if ((sender as VisualElement)?.BindingContext is NewsViewModel.NewsAdapter item && !item.ShowPlaceholder)
            {
                item.ShowError = true;
                item.ShowImage = false;
            }
        }
    }
}
