/*
 * Export options: a default file name, whether to ask for a name, an optional allowed period and
 * an optional default start.
 */
using System;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public class ExportRequest
    {
        public string DefaultFileName { get; set; }
        public bool AskForName { get; set; }
        public (DateTime Start, DateTime End)? PeriodLimit { get; set; }
        public DateTime? DefaultStart { get; set; }
    }
}
