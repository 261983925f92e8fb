namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to the NFC manager, performed when a tag is near: what to do and how it ended.
    /// </summary>
    public class NFCMessage
    {
        /// <summary>Error of the last step (null or empty when none); a field, as it is filled through <c>out</c>.</summary>
        public string Error;

        /// <summary>The operation, changed to its "Performed" member once done.</summary>
        public NFCOperation Operation { get; set; }
    }
}
