/*
 * Registers an Android content provider that inherits all behavior from FileProvider without
 * changes.
 */
using Android.Content;
using Android.Database;
using Android.Net;

using AndroidX.Core.Content;

namespace BraneTor.Droid.Providers
{
    /// <summary>
    /// Callers building content URIs must use this same authority string.
    /// </summary>
    [ContentProvider(new[] { "com.pridano.fentator.provider" })]
    public class GenericFileProvider : FileProvider { }
}
