/*
 * Carries extra text lines alongside an unhandled exception; LogFileGenerator writes them under a
 * More Details heading.
 */
using System;

namespace ObvaVex.Mobile.Helpers
{
    /// <summary>
    /// Helper to add more information on <see cref="UnhandledExceptionEventArgs"/>.
    /// </summary>
    /// <seealso cref="System.UnhandledExceptionEventArgs" />
    public class DetailedUnhandledExceptionEventArgs : UnhandledExceptionEventArgs
    {
        /// <summary>
        /// Gets or sets more details about the crash.
        /// </summary>
        /// <value>
        /// The more details.
        /// </value>
        public string[] MoreDetails { get; set; }

        /// <inheritdoc />
        public DetailedUnhandledExceptionEventArgs(object exception, bool isTerminating, string[] moreDetails = null) : base(exception, isTerminating)
        {
            // Null is accepted here, and LogFileGenerator treats it like an empty array.
            MoreDetails = moreDetails;
        }
    }
}
