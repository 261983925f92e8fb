/*
 * Observable list of variable view models for one log, rebuilt from the log's visible variables
 * when Update runs; every item shares the toggle callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.IoC;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class FilterLogViewModel : RangeObservableCollection<FilterVariableViewModel>
    {
        #region Properties

        FilterLog log;

        public string Key => log?.Key;

        public string Name => log?.Name;

        public string MeaningfulName
        {
            get
            {
                // Without a log, as after the list constructor, this is empty while Key and Name
                // are null.
                if (log == null)
                    return string.Empty;

                // A blank readable name falls back to Name.
                if (string.IsNullOrWhiteSpace(log.MeaningfulName))
                    return log.Name;

                return log.MeaningfulName;
            }
        }

        /// <summary>
        /// Without a log a new empty list comes back on each read, so items added to it are not
        /// kept.
        /// </summary>
        public List<FilterVariable> Variables => log?.Variables ?? new List<FilterVariable>();

        Action OnToggle { get; }

        #endregion Proprieties

        #region Constructors

        public FilterLogViewModel(FilterLog log, Action onToggle)
        {
            this.log = log;
            OnToggle = onToggle;
        }

        public FilterLogViewModel(IEnumerable<FilterVariableViewModel> items)
        {
            AddRange(items);
        }

        #endregion  Constructors

        #region Methods

        /// <summary>
        /// Needs a log from the first constructor. Clears, then refills, so hidden variables drop
        /// out; three variables with one hidden leave two items.
        /// </summary>
        public void Update()
        {
            Clear();

            AddRange(log.Variables
                .Where(entry => entry.IsVisibile)
                .Select(entity => new FilterVariableViewModel(entity, OnToggle))
                .ToList());
        }

        #endregion Methods
    }
}
