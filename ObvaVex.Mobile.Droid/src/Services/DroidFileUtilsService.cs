/*
 * Asks the Android media scanner to index the given paths, running the request through
 * TaskUtils.DoAction labelled NotifyOS.
 */
using Android.App;
using Android.Media;
using ObvaVex.Services;
using ObvaVex.Utils;

namespace ObvaVex.Mobile.Services {
    public class DroidFileUtilsService : DefaultFileUtilsService {
        public override void NotifyOS(params string[] paths) {
            TaskUtils.DoAction(() => {
                MediaScannerConnection.ScanFile(Application.Context, paths, null, null);
            }, "NotifyOS");
        }
    }
}
