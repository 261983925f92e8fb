namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// An entry of the device's alarm log: the parameters that hold its code, time stamp and status.
    /// </summary>
    public class Alarm
    {
        /// <summary>
        /// The position of the entry in the workspace's alarm log.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The parameter holding the alarm code (0 when the entry is empty).
        /// </summary>
        public Parameter Code { get; set; }

        /// <summary>
        /// The parameter holding the moment of the event.
        /// </summary>
        public Parameter TimeStamp { get; set; }

        /// <summary>
        /// The parameter holding the event status.
        /// </summary>
        public Parameter Status { get; set; }
    }
}
