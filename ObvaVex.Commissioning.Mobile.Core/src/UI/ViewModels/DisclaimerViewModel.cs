/*
 * Shows the licence terms as a list of checkbox items and lets the user continue only once every
 * item is checked. The constructor wires each item's OnCheck to the Accept command's
 * RaiseCanExecuteChanged, so ticking or unticking any box makes the command re-evaluate
 * AcceptCommandCanExecute. Accepting records the app name and licence version through the registry
 * service, then opens either the first-setup wizard or the home page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.IoC;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class DisclaimerViewModel : BaseMobileNavigableViewModel
    {
        #region Properties

        List<EulaElement> elements = null;
        public List<EulaElement> Elements
        {
            // Created on first read, so bindings never see null before the constructor assigns the
            // list.
            get => elements ?? (elements = new List<EulaElement>());
            set => SetProperty(ref elements, value);
        }

        DelegateCommand acceptCommand;
        public ICommand Accept
        {
            get => acceptCommand;
            set => SetProperty(ref acceptCommand, value as DelegateCommand);
        }

        #endregion Properties

        #region Constructors

        public DisclaimerViewModel()
        {
            acceptCommand = new DelegateCommand(ExecuteContinue, AcceptCommandCanExecute);
            // One item per entry of ApplicationConstants.Eula; each entry is a text function,
            // which Message calls on every read.
            Elements = ApplicationConstants.Eula.Select(e => new EulaElement()
            {
                MessageFunc = e,
                OnCheck = acceptCommand.RaiseCanExecuteChanged
            }).ToList();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// All is true for an empty list, so with no licence entries Accept is enabled from the
        /// start.
        /// </summary>
        bool AcceptCommandCanExecute() => Elements.All(e => e.IsChecked);

        public void ExecuteContinue()
        {
            RegistryService.TrySetValue("ApplicationName", ApplicationConstants.AppName);
            RegistryService.TrySetValue("EulaVersion", 1);
            // A missing status reads as NotDefined, which counts as not completed.
            RegistryService.TryGetValue("FirstSetupStatus", out FirstSetupWizardStatus status, FirstSetupWizardStatus.NotDefined);
            // The wizard opens only when it is enabled and not yet Completed; otherwise home is
            // shown. A null factory result is skipped, so nothing opens.
            if (ApplicationConstants.ShowFirstSetup && status != FirstSetupWizardStatus.Completed)
            {
                MasterPageViewModel.SetupViewModelFactory()?.Appear();
            }
            else
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
            }
        }

        #endregion Methods

        #region Classes

        public class EulaElement : NotificableEntity
        {
            #region Properties

            bool isChecked;
            public bool IsChecked
            {
                get => isChecked;
                set
                {
                    // OnCheck runs only when SetProperty reports a change, so setting the same
                    // value again does not re-query the command.
                    if (SetProperty(ref isChecked, value) && OnCheck != null)
                        OnCheck();
                }
            }

            public string Message => MessageFunc == null ? string.Empty : MessageFunc();

            public Func<string> MessageFunc { get; set; }

            public Action OnCheck { get; set; }

            #endregion Properties
        }

        #endregion Classes
    }
}
