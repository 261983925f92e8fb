/*
 * One master-page menu entry: a title, an optional icon, an enabled flag, a badge flag that raises
 * change notifications, and a factory that builds the target view model when needed.
 */
using System;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public class MasterPageItem : BaseViewModel
    {
        bool hasBadge = false;
        public bool HasBadge
        {
            get => hasBadge;
            set
            {
                if (SetProperty(ref hasBadge, value))
                    OnPropertyChanged(nameof(HasBadge));
            }
        }
        public string Title { get; set; }
        public string IconSource { get; set; }
        /// <summary>
        /// Only a null IconSource counts as having no icon; an empty string still reports true.
        /// </summary>
        public bool HasIcon => IconSource != null;
        public bool IsEnabled { get; set; }
        public Func<BaseMobileNavigableViewModel> ProduceTargetViewModel { get; set; }
    }
}
