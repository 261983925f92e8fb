/*
 * Lists stored configurations for browsing, filtering, opening and applying, and keeps two toolbar
 * items in step with the view model. An import item bound to the Browse command is built once and
 * added whenever the page appears or SelectedType changes. A warning item is created or removed on
 * the UI thread whenever the view model raises WarningCommandCanExecuteChanged. The event
 * subscriptions follow the page life cycle and the binding context. The configuration list is
 * loaded only on the first appearance.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Represents the configurations view.
    /// </summary>
    public partial class ConfigurationsListView : OptionMenuContentPage
    {
        #region [ Properties ]

        /// <summary>
        /// Gets a reference of the DispatcherService.
        /// </summary>
        protected readonly IDispatcherService DispatcherService = IoC.Instance.Resolve<IDispatcherService>();
        /// <summary>
        /// Null whenever no warning is shown; the warning handler uses this to tell whether it has
        /// an item to add or remove.
        /// </summary>
        private ToolbarItem warningToolbarItem;
        private ToolbarItem importConfigurationToolbarItem;
        private ConfigurationsListViewModel subscribedViewModel;

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The configurations list view model.</value>
        private ConfigurationsListViewModel ViewModel => BindingContext as ConfigurationsListViewModel;
        /// <summary>
        /// Counts appearances so the list is initialised only once; it is never reset.
        /// </summary>
        private int count;

        #endregion


        #region [ Constructors ]

        public ConfigurationsListView()
        {
            InitializeComponent();
            // The Command binding resolves against the page's view model once the item inherits
            // the page's binding context, so it can be set up here before any context exists.
            this.importConfigurationToolbarItem = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Secondary,
                Text = ApplicaStrings.Import,
            };
            this.importConfigurationToolbarItem.SetBinding(ToolbarItem.CommandProperty, nameof(ConfigurationsListViewModel.Browse));
        }

        #endregion


        #region [ View Overrides ]

        /// <summary>
        /// At this point ViewModel already returns the new context, so the handler is removed from
        /// the previously subscribed view model before it is added to the new one.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (subscribedViewModel != null)
            {
                subscribedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            base.OnBindingContextChanged();

            subscribedViewModel = ViewModel;

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            // Brings the warning item in line with the new view model right away, without waiting
            // for its next event.
            this.ViewModel_WarningCommandCanExecuteChanged(null, EventArgs.Empty);
        }
        protected override void OnAppearing()
        {
            // With no view model, the page asks the home view model factory for a view model,
            // calls Appear on it and returns without running base.OnAppearing.
            if (BindingContext == null)
            {
                var func = MasterPageViewModel.HomeViewModelFactory;
                func.Invoke()?.Appear();
                return;
            }
            base.OnAppearing();
            this.SetImportConfigurationToolbar();
            // Attached on every appearance and detached in OnDisappearing, so each visible period
            // has exactly one subscription.
            ViewModel.WarningCommandCanExecuteChanged += ViewModel_WarningCommandCanExecuteChanged;
            // On the first appearance count is 0, so the list is loaded; later appearances keep
            // the current list.
            if (count == 0)
            {
                this.ViewModel.InitConfigurationListAsync();
            }

            count++;
        }
        protected override void OnDisappearing()
        {
            if (ViewModel != null)
            {
                ViewModel.WarningCommandCanExecuteChanged -= ViewModel_WarningCommandCanExecuteChanged;
            }
            base.OnDisappearing();

        }

        #endregion

        #region [ Methods]

        protected void SetImportConfigurationToolbar()
        {

            // The Contains check lets this run on every appearance and every SelectedType change
            // without adding the item twice.
            if (importConfigurationToolbarItem != null && !ToolbarItems.Contains(importConfigurationToolbarItem))
            {
                this.ToolbarItems.Add(importConfigurationToolbarItem);
            }
            this.OnToolbarItemAdded();
        }

        #endregion


        #region [ Event Handlers ]

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The new text goes to FilterText through TaskUtils.DoAction, tagged with this
            // handler's name.
            ObvaVex.Utils.TaskUtils.DoAction(() =>
            {
                this.ViewModel.FilterText = e.NewTextValue;
            }, nameof(this.Entry_TextChanged));
        }

        private void ViewModel_WarningCommandCanExecuteChanged(object sender, EventArgs e)
        {
            // Toolbar items may only be changed on the UI thread, and the event can come from
            // another thread.
            this.DispatcherService.ExecuteOnUiThread(() =>
            {
                if (ViewModel != null)
                {
                    // The item is inserted at index 0 so it comes before the other toolbar items.
                    // An item is created only when CanWarning is true and none exists; any other
                    // call that finds an item removes it only when CanWarning is false.
                    bool canWarning = this.ViewModel.CanWarning();
                    if (canWarning && this.warningToolbarItem == null)
                    {
                        this.warningToolbarItem = new ToolbarItem()
                        {
                            Text = ApplicaStrings.Warning,
                            IconImageSource = Constants.TOOLBAR_ALERT_ICON,
                        };
                        this.warningToolbarItem.SetBinding(ToolbarItem.CommandProperty, nameof(ConfigurationsListViewModel.Warning));
                        this.ToolbarItems.Insert(0, this.warningToolbarItem);
                    }
                    else if (!canWarning && this.warningToolbarItem != null)
                    {
                        this.ToolbarItems.Remove(this.warningToolbarItem);
                        this.OnToolbarItemRemoved(this.warningToolbarItem);
                        this.warningToolbarItem = null;
                    }
                }
            });
        }
        void ListView_ItemSelected(object sender, EventArgs e)
        {
            // The tapped row is found through the sender's binding context; if the sender is not a
            // VisualElement or its context is not an adapter, the tap is ignored.
            ConfigurationListView_ElementAdapter element = (sender as VisualElement)?.BindingContext as ConfigurationListView_ElementAdapter;
            if (element == null)
            {
                return;
            }

            // A folder row opens that folder, and any other row applies its configuration.
            if (element.IsFolder)
            {
                this.ViewModel.ExecuteOpenFolder(element);
            }
            else
            {
                this.ViewModel.ExecuteApply(element);
            }

        }

        void CustomViewCell_Clicked(object sender, EventArgs e)
        {
            ConfigurationListView_ElementAdapter element = (sender as View).BindingContext as ConfigurationListView_ElementAdapter;
            // The menu is anchored to the tapped view and filled with the actions that
            // GetMenuActions returns for this element; rows without that function show nothing.
            if (element != null && element.GetMenuActions != null)
            {
                IContextMenuService contextMenuService = IoC.Instance.Resolve<IContextMenuService>();
                contextMenuService.ShowContextMenu(element, sender as View, element.GetMenuActions(element));
            }
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changing SelectedType re-runs the toolbar setup so the import item is present for
            // the new type.
            if (e.PropertyName == nameof(this.ViewModel.SelectedType))
            {
                this.SetImportConfigurationToolbar();
            }

        }

        #endregion
    }
}
