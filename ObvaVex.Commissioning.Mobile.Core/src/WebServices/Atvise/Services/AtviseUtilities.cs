namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    /// <summary>
    /// Helpers for the names the HTML UI sends in Atvise-style requests.
    /// </summary>
    public static class AtviseUtilities
    {
        /// <summary>Separator of the elements of an Atvise node address (<c>AGENT.OBJECTS.Analogs.Name</c>).</summary>
        public const char NODE_SEPARATOR = '.';

        /// <summary>
        /// Gets the parameter name inside an Atvise node address: the last element of the address, trimmed.
        /// A plain name is returned trimmed; null stays null.
        /// </summary>
        /// <param name="address">node address or parameter name</param>
        public static string GetParameterTrimmedName(string address)
        {
            if (address == null)
                return null;

            string name = address.Trim();
            int separator = name.LastIndexOf(NODE_SEPARATOR);
            return separator < 0 ? name : name.Substring(separator + 1).Trim();
        }
    }
}
