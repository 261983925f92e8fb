/*
 * Holds the editable state of a dialog for choosing value limits. The constructor turns an
 * incoming Extent into two text fields and one of three mode flags, and the bound view then reads
 * and writes those properties. Change notifications come from SetProperty, and Error also
 * announces ShowError because that value is computed from it. The caller keeps the
 * ManualResetEvent and Result; nothing in this class sets, resets or waits on the event, or fills
 * Result.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Entities;

using System;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class CustomLimitsDialogViewModel : NotificableEntity
    {
        public CustomLimitsDialogViewModel(Extent init, ManualResetEvent manualResetEvent)
        {
            this.ManualResetEvent = manualResetEvent;
            // Each bound is shown as text. A missing Extents tuple or a missing item leaves the
            // field null, so the entry starts blank.
            this.MinVal = init.Extents?.Item1?.ToString();
            this.MaxVal = init.Extents?.Item2?.ToString();
            // Exactly one flag ends up true here: Auto and Manual pick their own option, and any
            // other value of init?.Type falls to the default option. The setters do not clear the
            // other flags, so later switching between options relies on the bound controls.
            switch (init?.Type)
            {
                case ExtentType.Auto:
                    this.IsAutomaticSelected = true;
                    break;
                case ExtentType.Manual:
                    this.IsManualSelected = true;
                    break;
                default:
                    this.IsDefaultSelected = true;
                    break;
            }
        }

        public ManualResetEvent ManualResetEvent { get; set; }

        public Extent Result { get; set; }

        /// <summary>
        /// Blanking a button's text hides that button; with the default texts both buttons show.
        /// </summary>
        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = Resources.ApplicaStrings.Ok;

        public string NegativeButtonText { get; set; } = Resources.ApplicaStrings.Cancel;

        private bool isDefaultSelected;
        public bool IsDefaultSelected
        {
            get
            {
                return isDefaultSelected;
            }
            set
            {
                SetProperty(ref isDefaultSelected, value);
            }
        }

        private bool isAutomaticSelected;
        public bool IsAutomaticSelected
        {
            get
            {
                return isAutomaticSelected;
            }
            set
            {
                SetProperty(ref isAutomaticSelected, value);
            }
        }

        private bool isManualSelected;
        public bool IsManualSelected
        {
            get
            {
                return isManualSelected;
            }
            set
            {
                SetProperty(ref isManualSelected, value);
            }
        }

        private string error;
        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                SetProperty(ref error, value);
                // ShowError has no backing field, so without this extra notification the view
                // would keep the old error visibility after Error changes.
                OnPropertyChanged(nameof(ShowError));
            }
        }

        public bool ShowError => !string.IsNullOrWhiteSpace(Error);

        private string minVal;
        public string MinVal
        {
            get
            {
                return minVal;
            }
            set
            {
                SetProperty(ref minVal, value);
            }
        }

        private string maxVal;
        public string MaxVal
        {
            get
            {
                return maxVal;
            }
            set
            {
                SetProperty(ref maxVal, value);
            }
        }
    }
}
