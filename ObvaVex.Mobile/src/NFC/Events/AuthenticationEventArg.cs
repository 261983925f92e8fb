/*
 * Event data carrying two flags, whether authentication succeeded and whether a password protects
 * the target, both fixed when the object is constructed.
 */
using System;

namespace ObvaVex.Mobile.NFC.Events
{
    /// <summary>
    /// Event Arguments containing information if it is password protected and if authenticated.
    /// </summary>
    public class AuthenticationEventArg : EventArgs
    {
        /// <summary>
        /// Only the constructor assigns these backing fields, and the properties expose no setter,
        /// so the values cannot change after the event is raised.
        /// </summary>
        bool isAuthenticated;
        bool isPasswordProtected;

        /// <summary>
        /// Gets if authenticated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if authenticated; otherwise, <c>false</c>.
        /// </value>
        public bool IsAuthenticated => isAuthenticated;

        /// <summary>
        /// Gets if is password protected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is password protected]; otherwise, <c>false</c>.
        /// </value>
        public bool IsPasswordProtected => isPasswordProtected;

        public AuthenticationEventArg(bool isAuthenticated, bool isPasswordProtected)
        {
            this.isAuthenticated = isAuthenticated;
            this.isPasswordProtected = isPasswordProtected;
        }
    }
}
