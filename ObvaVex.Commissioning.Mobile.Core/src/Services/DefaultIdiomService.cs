using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Device = Xamarin.Forms.Device;
using FormsIdiom = Xamarin.Forms.TargetIdiom;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Default <see cref="IIdiomService"/>: the idiom of the device as Xamarin.Forms reports it.
    /// </summary>
    public class DefaultIdiomService : IIdiomService
    {
        /// <summary>
        /// The idiom name the cloud packages are tagged with: "tablet" on tablets, "mobile" otherwise.
        /// </summary>
        public string GetIdiom() => GetTargetIdiom() == TargetIdiom.Tablet ? "tablet" : "mobile";

        /// <summary>
        /// The kind of device the application runs on.
        /// </summary>
        public TargetIdiom GetTargetIdiom()
        {
            switch (Device.Idiom)
            {
                case FormsIdiom.Phone:
                    return TargetIdiom.Phone;
                case FormsIdiom.Tablet:
                    return TargetIdiom.Tablet;
                case FormsIdiom.Desktop:
                    return TargetIdiom.Desktop;
                case FormsIdiom.TV:
                    return TargetIdiom.TV;
                case FormsIdiom.Watch:
                    return TargetIdiom.Watch;
                default:
                    return TargetIdiom.Unsupported;
            }
        }
    }
}
