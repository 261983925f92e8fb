/*
 * Base view model for pages that show web content served by the Atvise and local server managers.
 * The constructor takes the content URL from AtviseManager and turns on ManageWebService.
 * Initialize requires that URL and, while ManageWebService is on and the local servers are
 * inactive, resets the Atvise display stack and pushes a display. OnFinalize pops a display when
 * ManageWebService is on and then releases the view model. Loading and error hooks are empty
 * virtual methods for subclasses to override.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services;
using ObvaVex.Commissioning.Mobile.WebServices;
using ObvaVex.Commissioning.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Policy;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.Utils;
using Xamarin.Essentials;
using ObvaVex.Components.Services;
using Newtonsoft.Json;
using ObvaVex.Utils;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses
{
    /// <seealso cref="ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses.InteractionCommandsViewModel" />
    public class WebContentViewModel : InteractionCommandsViewModel
    {
        private LocalServersManager localServersManager;
        private AtviseManager atviseManager;
        private string webContentUrl;
        private string domain;
        private bool manageWebService;
        /// <summary>
        /// Reload is requested by default until a caller turns it off.
        /// </summary>
        private bool forceReload = true;
        private bool isDebuggable;

        private IEnumerable<Cookie> cookies;

        /// <summary>
        /// Both managers are resolved from the IoC container on first use and cached in their
        /// fields.
        /// </summary>
        protected LocalServersManager LocalServersManager => (localServersManager ?? (localServersManager = IoC.Instance.Resolve<LocalServersManager>()));
        protected AtviseManager AtviseManager => (atviseManager ?? (atviseManager = IoC.Instance.Resolve<AtviseManager>()));
        /// <summary>Gets or sets the web content URL.</summary>
        /// <value>The web content URL.</value>
        public string WebContentUrl { get => webContentUrl; set => SetProperty(ref webContentUrl, value); }
        public string Domain { get => domain; set => SetProperty(ref domain, value); }
        public bool ManageWebService { get => manageWebService; set => SetProperty(ref manageWebService, value); }
        public bool IsDebuggable { get => isDebuggable; set => SetProperty(ref isDebuggable, value); }
        public bool ForceReload { get => forceReload; set => SetProperty(ref forceReload, value); }
        /// <summary>
        /// Unlike the other properties, Cookies raises its change notification on every assignment,
        /// even when the value is the same.
        /// </summary>
        public IEnumerable<Cookie> Cookies { get => cookies; set { cookies = value; OnPropertyChanged(nameof(Cookies)); } }

        public WebContentViewModel() : base()
        {
            ManageWebService = true;
            // Reading AtviseManager here resolves it from IoC, so the container must be set up
            // before this view model is created.
            WebContentUrl = AtviseManager.GetWebContentUrl();
        }

        /// <summary>
        /// Sets the root folder.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        public void SetRootFolder(string rootFolder)
        {
            LocalServersManager.FilesRootPath = rootFolder;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            
            if(String.IsNullOrEmpty(this.WebContentUrl))
            {
                // A null or empty URL throws here, after base initialisation has already run.
                throw new ArgumentNullException(nameof(this.WebContentUrl));
            }
            
            if(this.ManageWebService)
            {
                // Only when the local servers are not active is the Atvise display stack cleared
                // and a new display pushed.
                if(!LocalServersManager.IsActive)
                {
                    this.AtviseManager.Clear();
                    this.AtviseManager.AddDisplayToStack();
                }
            }
            // Debug mode follows whether the current workspace user is a developer.
            this.IsDebuggable = MobileWorkspace.Current.IsDeveloperUser;
        }

        #region IWebContentPageMethods

        /// <summary>
        /// Shows the loading.
        /// </summary>
        public virtual void ShowLoading()
        {
        }

        /// <summary>
        /// Hides the loading.
        /// </summary>
        public virtual void HideLoading()
        {
        }

        /// <summary>
        /// Notify an error on the web view.
        /// </summary>
        public virtual void OnError()
        {
        }

        #endregion

        protected override void OnFinalize()
        {
            if(this.ManageWebService)
            {
                // The display is popped only when ManageWebService is on here, so changing that
                // flag between Initialize and finalisation changes whether a pop happens; Release
                // runs before base finalisation.
                this.AtviseManager.RemoveAndGetLastStackDisplay();
            }
            this.Release();
            base.OnFinalize();
        }
    }
}
