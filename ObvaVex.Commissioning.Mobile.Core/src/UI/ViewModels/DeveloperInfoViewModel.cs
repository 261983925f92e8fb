/*
 * Builds a fixed list of label/value rows showing configured service base URLs and tenants,
 * grouped under header rows. Headers are marked with IsHeader and an empty description. All values
 * are read once in the constructor, so later changes to the settings appear only if DevSettings is
 * reassigned.
 */
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.ViewModels;
using ObvaVex.CloudServices;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class DeveloperInfoViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Assigning through the property raises change notification, so replacing the whole list
        /// refreshes bound views.
        /// </summary>
        private List<DeveloperInfoAdapter> devSettings;
        public List<DeveloperInfoAdapter> DevSettings
        {
            get => devSettings;
            set => SetProperty(ref devSettings, value);
        }

        public DeveloperInfoViewModel()
        {
            DevSettings = new List<DeveloperInfoAdapter>
            {
                new DeveloperInfoAdapter("WELSALIA", string.Empty, true),
                new DeveloperInfoAdapter("WelsaliaBaseURL", WelsaliaAPI.BASE_URL_Welsalia),
                new DeveloperInfoAdapter("WelsaliaPublicTenant", ContentManagerApi.PUBLIC_TENANT.Invoke()),

                new DeveloperInfoAdapter("RED", string.Empty, true),
                new DeveloperInfoAdapter("RedBaseAuthURL", RedAPI.RED_Auth),
                new DeveloperInfoAdapter("RedBaseURL", RedAPI.BaseURL),
                new DeveloperInfoAdapter("RedTenant", ApplicationSettings.RedTenant ?? ApplicationConstants.RedTenant),

                new DeveloperInfoAdapter("TERA", string.Empty, true),
                new DeveloperInfoAdapter("TeraBaseURL", WelsaliaAPI.BASE_URL_Tera)
            };
        }

        /// <summary>
        /// One row. Title is fixed, while Description notifies on change, so a row's value can be
        /// updated in place.
        /// </summary>
        public class DeveloperInfoAdapter : BaseViewModel
        {
            private string description;

            public string Title { get; }
            public string Description
            {
                get => description;
                set => SetProperty(ref description, value);
            }
            public bool IsHeader { get; set; }

            /// <summary>
            /// isHeader defaults to false, so value rows need only a title and a description.
            /// </summary>
            public DeveloperInfoAdapter(string title, string description, bool isHeader = false)
            {
                Title = title;
                Description = description;
                IsHeader = isHeader;
            }
        }
    }
}
