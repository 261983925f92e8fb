// Stand-in for the outside library ZXing.Net.Mobile.Forms (not served by NuGet here), written from its callers.
// The camera belongs to a platform part; it hands each frame to ProcessFrame, and ZXing.Net decodes it.
using ZXing;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Handles a barcode found in a camera frame.
    /// </summary>
    public delegate void ScanResultDelegate(Result result);

    /// <summary>
    /// A camera view that reports the barcodes it sees.
    /// </summary>
    public class ZXingScannerView : View
    {
        /// <summary>Backs <see cref="IsScanning"/>.</summary>
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        /// <summary>Backs <see cref="IsAnalyzing"/>.</summary>
        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        private readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric();

        /// <summary>Raised, on the thread that handed in the frame, for each barcode found.</summary>
        public event ScanResultDelegate OnScanResult;

        /// <summary>Gets or sets whether the camera runs.</summary>
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>Gets or sets whether the frames are decoded; false keeps the camera on but finds nothing.</summary>
        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        /// <summary>
        /// Decodes a camera frame while scanning and analyzing, and raises <see cref="OnScanResult"/> when it
        /// holds a barcode.
        /// </summary>
        /// <param name="frame">The frame's luminance (e.g. a PlanarYUVLuminanceSource over the camera buffer).</param>
        /// <returns>The barcode found, or null.</returns>
        public Result ProcessFrame(LuminanceSource frame)
        {
            if (frame == null || !IsScanning || !IsAnalyzing)
                return null;

            Result result;
            lock (reader)
            {
                result = reader.Decode(frame);
            }

            if (result != null)
                OnScanResult?.Invoke(result);
            return result;
        }
    }
}
