using System;
using System.Net;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// WebView Custom Control Implementation.
    /// </summary>
    public class CustomWebView : View
    {
        #region Public Methods

        /// <summary>
        /// Registers the clean up method.
        /// </summary>
        /// <param name="rendererCleanUp">The clean up method.</param>
        public void RegisterRendererCleanUp(Action rendererCleanUp)
        {
            this.rendererCleanUp = rendererCleanUp;
        }

        /// <summary>
        /// Registers the java script executer.
        /// </summary>
        /// <param name="javaScriptExecuter">The java script executer.</param>
        public void RegisterJavaScriptExecuter(Action<string> javaScriptExecuter)
        {
            this.javaScriptExecuter = javaScriptExecuter;
        }

        /// <summary>
        /// Call the clean up method, if it is specified.
        /// </summary>
        public void CleanUp()
        {
            rendererCleanUp?.Invoke();
        }

        /// <summary>
        /// Executes the java script code, if an executer is specified.
        /// </summary>
        /// <param name="jsCode">The js code.</param>
        public void ExecuteJavaScriptCode(string jsCode)
        {
            javaScriptExecuter?.Invoke(jsCode);
        }

        /// <summary>
        /// Used to notify the PageContentLoaded event that the page has been loaded.
        /// </summary>
        public void NotifyPageContentLoaded()
        {
            PageContentLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifies an external event that an erro occured.
        /// </summary>
        /// <param name="error">The error.</param>
        public void NotifyError(string error)
        {
            Error?.Invoke(this, error);
        }

        /// <summary>
        /// Notifies an external event that an redirect occured.
        /// </summary>
        /// <param name="queryParameters">The query parameters.</param>
        public void NotifyRedirect(string queryParameters)
        {
            RedirectIntercepted?.Invoke(this, queryParameters);
        }

        #endregion

        #region Public Events

        /// <summary>    
        /// To indicate a finished page load has occurred   
        /// </summary>
        public event EventHandler PageContentLoaded;

        /// <summary>    
        /// To indicate an error has occurred   
        /// </summary>
        public event EventHandler<string> Error;

        /// <summary>    
        /// To indicate a redirect was made    
        /// </summary>
        public event EventHandler<string> RedirectIntercepted;

        #endregion

        #region Public Bindable Properties

        /// <summary>
        /// The uri
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(CustomWebView), null, BindingMode.OneWay);

        /// <summary>
        /// The is debuggable
        /// </summary>
        public static readonly BindableProperty IsDebuggableProperty = BindableProperty.Create("IsDebuggable", typeof(bool), typeof(CustomWebView), false, BindingMode.OneWay);

        /// <summary>
        /// The handled redirects
        /// </summary>
        public static readonly BindableProperty HandledRedirectsProperty = BindableProperty.Create("HandledRedirects", typeof(List<string>), typeof(CustomWebView), null, BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the uri.
        /// </summary>
        /// <value>The uri.</value>
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        /// <value>The domain.</value>
        public string Domain { get; set; }

        private bool allowZoom = false;

        /// <summary>
        /// Gets or sets a value indicating whether [allow zoom].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow zoom]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowZoom
        {
            get { return allowZoom; }
            set
            {
                allowZoom = value;
                OnPropertyChanged("AllowZoom");
            }
        }

        private bool isDebuggable = false;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is debuggable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is debuggable; otherwise, <c>false</c>.
        /// </value>
        public bool IsDebuggable
        {
            get { return (bool)GetValue(IsDebuggableProperty); }
            set
            {
                SetValue(IsDebuggableProperty, value);
                OnPropertyChanged("IsDebuggable");
            }
        }

        private IEnumerable<Cookie> cookies = null;

        /// <summary>
        /// Gets or sets the cookies.
        /// </summary>
        /// <value>The cookies.</value>
        public IEnumerable<Cookie> Cookies
        {
            get { return cookies; }
            set
            {
                cookies = value;
                OnPropertyChanged("Cookies");
            }
        }

        /// <summary>
        /// Gets or sets the handled redirects.
        /// </summary>
        /// <value>The handled redirects.</value>
        public List<string> HandledRedirects
        {
            get { return (List<string>)GetValue(HandledRedirectsProperty); }
            set { SetValue(HandledRedirectsProperty, value); }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The renderer clean up
        /// </summary>
        private Action rendererCleanUp = null;

        /// <summary>
        /// The java script executer
        /// </summary>
        private Action<string> javaScriptExecuter = null;

        #endregion
    }
}
