using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// PDF Custom WebView Implementation.
    /// </summary>
    public class PdfWebView : WebView
    {
        #region Public Bindable Properties

        /// <summary>
        /// The PDF file path
        /// </summary>  
        public static readonly BindableProperty PdfFilePathProperty = BindableProperty.Create("PdfFilePath", typeof(string), typeof(PdfWebView), null, BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the PDF file path.
        /// </summary>
        /// <value>The PDF file path.</value>
        public string PdfFilePath
        {
            get { return (string)GetValue(PdfFilePathProperty); }
            set { SetValue(PdfFilePathProperty, value); }
        }

        #endregion
    }
}
