/*
 * Android file and folder pickers for the app. Each picker builds an intent and runs it through
 * ExecuteForeground and the current activity's IIntentsLauncher, then reads the returned intent.
 * The synchronous BrowseFile turns the chosen URI into a file name and checks its extension. It
 * then copies the content into the app's external files directory and returns that copy's path.
 * The async overload instead returns an open input stream with the display name. The static
 * helpers below map document, content and file URIs to filesystem paths where they can, and
 * failures end in null or (null, null) rather than an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using ObvaVex;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Core.Logging;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Utils;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    /// <summary>
    /// The pickers cast Platform.CurrentActivity to IIntentsLauncher outside any try block, so the
    /// current activity must implement it.
    /// </summary>
    public class DroidDialogService : MobileDialogService
    {
        private const string DIALOG_TAG = "DIALOG_TAG";

        public DroidDialogService(IDispatcherService dispatcherService, ILoadingService loadingService, IPopupService popupService)
               : base(dispatcherService, loadingService, popupService)
        { }

        /// <summary>
        /// Returns a one-element array holding a local file path. It returns null on cancel, on an
        /// extension mismatch, when the target would leave the base directory, on a failed copy, or
        /// on any exception.
        /// </summary>
        public override string[] BrowseFile(DialogFileSettings settings)
        {
            Intent intent = new Intent();
            if (!string.IsNullOrEmpty(settings.DefaultFileName))
            {
                intent.SetData(Android.Net.Uri.Parse("file:///" + settings.DefaultFileName));
            }

            // DefaultExtension is appended to "application/" exactly as given, so the picker is
            // narrowed to that MIME type. Without it, any application type is offered.
            if(string.IsNullOrEmpty(settings.DefaultExtension))
                intent.SetType("application/*");
            else
                intent.SetType("application/" + settings.DefaultExtension);
            intent.SetAction(Intent.ActionGetContent);
            // The launcher hands back the result intent directly. A null result is treated as the
            // user cancelling and falls through to the final return null.
            Intent result = this.ExecuteForeground(() => ((IIntentsLauncher)Platform.CurrentActivity).StartActivityWaitForResult(Intent.CreateChooser(intent, settings.Title)));
            if (result != null)
            {
                try
                {
                    global::Android.Net.Uri filePath = result.Data;

                    // If GetPath resolves to a file that already exists on disk, that path is
                    // returned as is and nothing is copied.
                    string realUri = GetPath(Platform.CurrentActivity, filePath);
                    if (System.IO.File.Exists(realUri))
                        return new[] { realUri };
                    string b;
                    // When the resolver reports no MIME type, the name comes from the resolved
                    // path or, if GetPath gave null, from the raw URI string. Otherwise the
                    // provider is queried for its display-name column.
                    if (Platform.CurrentActivity.ContentResolver.GetType(filePath) == null)
                    {
                        if (realUri == null)
                            b = Path.GetFileName(filePath.ToString());
                        else
                            b = Path.GetFileName(realUri);
                    }
                    else
                    {
                        Android.Net.Uri uri = result.Data;
                        ICursor cursor = Platform.CurrentActivity.ContentResolver.Query(uri, null, null, null, null);
                        try
                        {
                            int nameIndex = cursor.GetColumnIndex(MediaStore.MediaColumns.DisplayName);
                            int sizeIndex = cursor.GetColumnIndex(MediaStore.MediaColumns.Size);
                            // Only the first row is read. The finally block closes the cursor even
                            // when reading the name throws.
                            cursor.MoveToFirst();
                            b = Path.GetFileName(cursor.GetString(nameIndex));
                        }
                        finally
                        {
                            cursor?.Close();
                        }
                    }
                    // Path.GetExtension keeps the leading dot and string.Equals is ordinal and
                    // case-sensitive. For example, "plan.XML" checked against ".xml" is rejected
                    // with an error popup and null.
                    if (!string.IsNullOrWhiteSpace(settings.DefaultExtension) && !Path.GetExtension(b).Equals(settings.DefaultExtension))
                    {
                        // The popup's result is discarded, so null is returned while the message
                        // may still be on screen.
                        IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ComponentsStrings.InvalidFileFormat, ApplicaStrings.Warning, DialogMessageType.Error));
                        return null;
                    }
         
                    // The copy lands in the app-specific external files root that
                    // GetExternalFilesDir(null) returns.
                    string externalFilesDir = Platform.CurrentActivity.GetExternalFilesDir(null).ToString();
                    try
                    {
                        var s = PathUtils.Combine(externalFilesDir, b);
                        // The base is normalised to end in exactly one separator, so a sibling
                        // such as "/files-old" cannot pass a prefix test against "/files". A name
                        // that climbs out, such as "../x", makes the method return null before
                        // anything is written.
                        string baseDir = Path.GetFullPath(externalFilesDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        if (!Path.GetFullPath(s).StartsWith(baseDir, StringComparison.Ordinal))
                        {
                            return null;
                        }
                        // This compares against the extension part of DefaultExtension. For
                        // example, ".xml" yields ".xml" and a copy named "a.csv" is refused.
                        if (!string.IsNullOrEmpty(settings.DefaultExtension) && Path.GetExtension(s) != Path.GetExtension(settings.DefaultExtension))
                        {
                            return null;
                        }
                        // CopyFileStream swallows its own errors and deletes the partial file.
                        // Success is therefore decided only by the existence check below, and a
                        // missing file falls through to the final return null.
                        CopyFileStream(new Java.IO.File(s), filePath, Platform.CurrentActivity);
                        if (System.IO.File.Exists(s))
                            return new[] { s };
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                    
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts any MIME type and checks the display name's extension against defaultExtension
        /// with every '*' removed. It returns an open provider stream plus the file name, which the
        /// caller must dispose, or (null, null) on cancel, mismatch or error.
        /// </summary>
        public override async Task<(Stream FileData, string FileName)> BrowseFile(string title, string defaultFileName, string defaultExtension)
        {
            // Despite the variable's name, it ends up holding the chosen file's name; the
            // extension is taken from it later.
            string fileExtension = null;
            Intent intent = new Intent();
            if (!string.IsNullOrEmpty(defaultFileName))
            {
                intent.SetData(Android.Net.Uri.Parse("file:///" + defaultFileName));
            }
         
            intent.SetType("*/*");
            intent.SetAction(Intent.ActionGetContent);
            Intent result = this.ExecuteForeground(() => ((IIntentsLauncher)Platform.CurrentActivity).StartActivityWaitForResult(Intent.CreateChooser(intent, title)));
            if (result != null)
            {
                try
                {
                    var filePath = result.Data;
                    // The file name is obtained the same way as in the synchronous overload: from
                    // the resolved path or URI when no MIME type is reported, otherwise from the
                    // display-name column.
                    if (Platform.CurrentActivity.ContentResolver.GetType(filePath) == null)
                    {
                        var realPath = GetPath(Platform.CurrentActivity, filePath);
                        if (realPath == null)
                            fileExtension = Path.GetFileName(filePath.ToString());
                        else
                            fileExtension = Path.GetFileName(realPath);
                    }
                    else
                    {
                        Android.Net.Uri uri = result.Data;
                        ICursor cursor = Platform.CurrentActivity.ContentResolver.Query(uri, null, null, null, null);
                        try
                        {
                            int nameIndex = cursor.GetColumnIndex(MediaStore.MediaColumns.DisplayName);
                            int sizeIndex = cursor.GetColumnIndex(MediaStore.MediaColumns.Size);
                            cursor.MoveToFirst();
                            fileExtension = cursor.GetString(nameIndex);
                        }
                        finally
                        {
                            cursor?.Close();
                        }
                    }

                    // For example, "*.csv" becomes ".csv", which then has to equal
                    // Path.GetExtension of the name exactly, dot and case included.
                    var searchedExtension = defaultExtension?.Replace("*", "");
                    if (!string.IsNullOrWhiteSpace(defaultExtension) && !Path.GetExtension(fileExtension).Equals(searchedExtension))
                    {
                        // With verbose debugging on, the message also names the expected
                        // extension.
                        if (IoC.Instance.Resolve<IPlatformService>().IsVerboseDebugEnabled)
                        {
                            await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(
                                $"{ComponentsStrings.InvalidFileFormat}{string.Format(ApplicaStrings.InvalidFileFormatVerbose, searchedExtension)}",
                                ApplicaStrings.Warning, DialogMessageType.Error));
                        } else{                                           
                            await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(
                                              ComponentsStrings.InvalidFileFormat,
                                              ApplicaStrings.Warning, DialogMessageType.Error));
                        }
                       
                        fileExtension = null;
                        return (null, null);
                    }

                    string externalFilesDir = Platform.CurrentActivity.GetExternalFilesDir(null).ToString();
                    try
                    {
#pragma warning disable CA1806, CA1854
                        PathUtils.Combine(externalFilesDir, fileExtension);
#pragma warning restore CA1806, CA1854
                        // The stream is opened straight from the provider and no copy is made,
                        // unlike the synchronous overload.
                        var destFile = Platform.CurrentActivity.ContentResolver.OpenInputStream(filePath);
                        return (destFile, fileExtension);
                    }
                    catch (Exception)
                    {
                        fileExtension = null;
                        return (null, null);
                    }

                }
                catch (Exception)
                {
                    fileExtension = null;
                    return (null, null);
                }
            }

            fileExtension = null;
            return (null, null);
        }

        /// <summary>
        /// Opens the system document-tree picker and returns the chosen tree as a URI string, not a
        /// filesystem path, or null when cancelled. path is read after ExecuteForeground returns,
        /// so it carries a value only if the lambda has run by then.
        /// </summary>
        public override string BrowseFolder(string defaultFolderName = null)
        {
            var intent = new Intent(Intent.ActionOpenDocumentTree);
            string path = null;
            this.ExecuteForeground(() => { 
                var intentResult = ((IIntentsLauncher)Platform.CurrentActivity).StartActivityWaitForResult(intent);
                if (intentResult == null) return;
                path = intentResult.DataString;
            });
            return path;
        }

        /// <summary>
        /// Copies in 1024-byte chunks until Read returns 0. Any exception deletes dest and is not
        /// rethrown, so callers must check that the file exists.
        /// </summary>
        private void CopyFileStream(Java.IO.File dest, Android.Net.Uri uri, Context context)
        {
            try
            {
                using (System.IO.Stream inputStream = context.ContentResolver.OpenInputStream(uri))
                using (Java.IO.OutputStream outputStream = new Java.IO.FileOutputStream(dest))
                {
                    byte[] buffer = new byte[1024];
                    int bytesRead;
                    while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        outputStream.Write(buffer, 0, bytesRead);
                    }
                }
            }
            catch (Exception)
            {
                dest.Delete();
            }
        }

        /// <summary>
        /// Maps a URI to a filesystem path, or returns null when the URI kind isn't handled.
        /// Document URIs are dispatched by provider authority, other content URIs query the _data
        /// column, and file URIs return their path.
        /// </summary>
        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            if (DocumentsContract.IsDocumentUri(context, uri))
            {
                if (IsExternalStorageDocument(uri))
                {
                    // Example trace: an id "primary:Docs/a.xml" splits into "primary" and
                    // "Docs/a.xml", and the second part is appended to the app's external files
                    // path. Any other volume falls through to return null.
                    string[] split = DocumentsContract.GetDocumentId(uri).Split(':');
                    string type = split[0];
                    if ("primary".Equals(type, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return context.GetExternalFilesDir(null).AbsolutePath + "/" + split[1];
                    }
                }
                else if (IsDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    Android.Net.Uri contentUri = uri;
                    // Below API 26 (Android O), the document id is parsed as a long and appended
                    // to the public downloads URI, so a non-numeric id throws here. From O on, the
                    // document URI is queried as is.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                    {
                        contentUri = ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), long.Parse(id));
                    }
                    return GetDataColumn(context, contentUri, null, null);
                }
                else if (IsMediaDocument(uri))
                {
                    // Media ids split as type and row id. For example, "image:42" queries the
                    // images table with _id=42, and any other type leaves contentUri null.
                    string[] split = DocumentsContract.GetDocumentId(uri).Split(':');
                    string type = split[0];
                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    else if ("video".Equals(type))
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    else if ("audio".Equals(type))
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;

                    string selection = "_id=?";
                    string[] selectionArgs = new[] { split[1] };
                    return GetDataColumn(context, contentUri, selection, selectionArgs);
                }
            }
            else if ("content".Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase))
            {
                // URIs matched by IsGooglePhotosUri are answered with their last path segment and
                // no query is made.
                if (IsGooglePhotosUri(uri))
                    return uri.LastPathSegment;
                return GetDataColumn(context, uri, null, null);
            }
            else if ("file".Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase))
            {
                return uri.Path;
            }

            return null;
        }

        /// <summary>
        /// Queries only the _data column and returns the first row's value. It returns null when
        /// the cursor is null or empty, and the cursor is always closed. GetColumnIndexOrThrow
        /// throws if the provider lacks the column.
        /// </summary>
        public static string GetDataColumn(Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            ICursor cursor = null;
            string column = "_data";
            string[] projection = new[] { column };
            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int columnIndex = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(columnIndex);
                }
            }
            finally
            {
                cursor?.Close();
            }
            return null;
        }

        /// <summary>
        /// Each authority predicate below compares uri.Authority ordinally with one fixed provider
        /// authority, so a null authority gives false.
        /// </summary>
        public static bool IsExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool IsDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool IsMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        public static bool IsGooglePhotosUri(Android.Net.Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }
    }
}
