/*
 * Receives the print layout outcome and, once layout finishes, writes every page of the adapter's
 * document into a PDF at FilePath. TaskCompletionSource, FilePath and Adapter must be set before
 * layout starts. Cancellation or failure completes the task with null. Success passes the task and
 * path to PdfWriteResultCallback, which receives the write result.
 */
namespace Android.Print {
	using System;
	using System.IO;
	using System.Threading.Tasks;
	using Android.OS;
	using Android.Runtime;

	[Register ("android/print/PdfLayoutResultCallback")]
	public class PdfLayoutResultCallback : PrintDocumentAdapter.LayoutResultCallback {

		public TaskCompletionSource<string> TaskCompletionSource {get; set;}

		public string FilePath {get; set;}

		public PrintDocumentAdapter Adapter {get; set;}

		/// <summary>
		/// The base gets no handle, so a Java peer is made here through the no-argument
		/// constructor.
		/// </summary>
		public PdfLayoutResultCallback () : base (System.IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle == System.IntPtr.Zero) {
				global::Java.Interop.JniObjectReference _o = JniPeerMembers.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (_o.Handle, JniHandleOwnership.TransferLocalRef);
				JniPeerMembers.InstanceMethods.FinishCreateInstance ("()V", this, null);
			}
		}

		public override void OnLayoutCancelled ()
		{
			base.OnLayoutCancelled ();
			TaskCompletionSource.SetResult (null);
		}

		public override void OnLayoutFailed (Java.Lang.ICharSequence error)
		{
			base.OnLayoutFailed (error);
			TaskCompletionSource.SetResult (null);
		}

		public override void OnLayoutFinished (PrintDocumentInfo info, bool changed)
		{
			// Any earlier file is replaced with an empty one, with missing folders created first,
			// before it is opened for the writer.
			if (File.Exists (FilePath)) {
				File.Delete (FilePath);
			}

			Directory.CreateDirectory (Path.GetDirectoryName (FilePath));
			File.Create (FilePath).Close ();

			ParcelFileDescriptor fileDescriptor = ParcelFileDescriptor.Open (
				new Java.IO.File (FilePath), ParcelFileMode.ReadWrite
			);
			PdfWriteResultCallback resultCallback = new PdfWriteResultCallback (TaskCompletionSource, FilePath);
			Adapter.OnWrite (
				new PageRange [] { PageRange.AllPages },
				fileDescriptor,
				new Android.OS.CancellationSignal (),
				resultCallback
			);

			base.OnLayoutFinished (info, changed);
		}
	}
}
