using System;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Useful String extensions
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Puts the first character of the string in upper case.
        /// </summary>
        /// <param name="input">The input.</param>
        public static string FirstCharToUpper(this string input) =>
            input switch
            {
                null => null,
                "" => "",
                _ => input.First().ToString().ToUpper() + input.ToLower().Substring(1)
            };
    }
}
