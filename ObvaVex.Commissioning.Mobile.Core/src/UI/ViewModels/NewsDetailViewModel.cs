/*
 * Backs the news detail page. Assigning Item marks that item as read and cancels its notification.
 * The per-item key written here is the one NewsViewModel.NewsAdapter.IsNew reads with a default of
 * true, so storing false is what stops the list from showing the item as new. Every display
 * property reads through Item, so Item must be set before the view binds.
 */
using System;
using File2CFHelper;
using GalaSoft.MvvmLight.Ioc;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class NewsDetailViewModel : BaseMobileNavigableViewModel
    {
        private NewsItem item;
        public NewsItem Item
        {
            get { return item; }
            set
            {
                item = value;
                if (value != null)
                {
                    RegistryService.TrySetValue(RegistryKeys.GetProductKey(nameof(NewsItem),
                        value.Guid), false);
                    var notificationService = IoC.Instance.Resolve<INotificationService>();
                    // The notification id is the item's parsed Guid run through CalculateCrc and
                    // cast to int; Guid.Parse throws if the item's Guid string is not a valid
                    // GUID.
                    notificationService.Cancel((int)(Guid.Parse(value.Guid).CalculateCrc()));
                }                           
            }
        }

        public string Title
        {
            get { return Item.Title; }
        }

        public string Description
        {
            get { return Item.Description; }
        }

        public string Image
        {
            get { return Item.Image ?? string.Empty; }
        }

        public string Date
        {
            // PubDate is turned into text, parsed back by Targeting.DateAndTime and formatted with
            // the shared DateUtils format, the same way the list rows do it.
            get { return Targeting.DateAndTime.Parse(Item.PubDate.ToString()).ToString(DateUtils.DateFormat); }
        }

        public string ActionTitle
        {
            get { return Item.ActionTitle; }
        }

        public bool HasAction
        {
            get { return !string.IsNullOrWhiteSpace(Item.ActionTitle) && !string.IsNullOrWhiteSpace(Item.Action); }
        }

        public NewsDetailViewModel()
        {
            PageTitle = ApplicaStrings.News;
        }
    }
}
