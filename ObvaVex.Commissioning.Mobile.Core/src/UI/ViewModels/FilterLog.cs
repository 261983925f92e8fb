/*
 * Plain data for one log: its key, its plain and readable names, and the variables it offers for
 * filtering.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class FilterLog
    {
        #region Properties

        public string Key { get; set; }

        public string Name { get; set; }

        public string MeaningfulName { get; set; }

        public List<FilterVariable> Variables { get; set; }

        #endregion Properties
    }
}
