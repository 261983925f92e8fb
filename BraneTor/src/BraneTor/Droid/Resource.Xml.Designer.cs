namespace BraneTor.Droid {
    
    
    /// <summary>
    ///  Fornisce l'accesso alle risorse dell'applicazione.
    /// </summary>
    public partial class Resource {
        public partial class Styleable {
            private Styleable() {
            }
        }
        public class Xml {
            // aapt resource value: 0x7f120000
            public const int image_share_filepaths = 2131820544;
            
            // aapt resource value: 0x7f120001
            public const int provider_paths = 2131820545;
            
            // aapt resource value: 0x7f120002
            public const int standalone_badge = 2131820546;
            
            // aapt resource value: 0x7f120003
            public const int standalone_badge_gravity_bottom_end = 2131820547;
            
            // aapt resource value: 0x7f120004
            public const int standalone_badge_gravity_bottom_start = 2131820548;
            
            // aapt resource value: 0x7f120005
            public const int standalone_badge_gravity_top_start = 2131820549;
            
            // aapt resource value: 0x7f120006
            public const int standalone_badge_offset = 2131820550;
            
            // aapt resource value: 0x7f120007
            public const int xamarin_essentials_fileprovider_file_paths = 2131820551;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
