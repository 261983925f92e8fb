using System;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Documentacion view model
    /// </summary>
    public class ManualViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Gets or sets the current manual.
        /// </summary>
        /// <value>
        /// The current manual.
        /// </value>
        public string CurrentManual { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualViewModel"/> class.
        /// </summary>
        public ManualViewModel()
        {
            if (MobileWorkspace.Current.Manuals.Count() == 1)
            {
                //Show the manual assigned to device on FDT
                CurrentManual = MobileWorkspace.Current.Manuals.First().Path;
            }
        }
    }
}
