/*
 * View models for a screen of grouped choices. ChoiceOptionViewModel holds a list of
 * ChoiceOptionAdapter groups, and each group has a title, a description and its own list of
 * SetupViewModel.CheckButtonAdapter elements.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.ViewModels;
using System;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ChoiceOptionViewModel : BaseMobileNavigableViewModel
    {
        private List<ChoiceOptionAdapter> choiceOptions;
        /// <summary>
        /// When the field is null, reading the list stores and returns a new empty list, so a null
        /// passed to the constructor still gives bindings an empty list.
        /// </summary>
        public List<ChoiceOptionAdapter> ChoiceOptions { get => choiceOptions ??= new List<ChoiceOptionAdapter>(); set => SetProperty(ref choiceOptions, value); }

        public ChoiceOptionViewModel(List<ChoiceOptionAdapter> choiceOptions)
        {
            ChoiceOptions = choiceOptions;
        }

        public class ChoiceOptionAdapter : BaseViewModel
        {
            private readonly Func<string> titleFunc;
            private readonly Func<string> descriptionFunc;

            /// <summary>
            /// Title and Description call the given delegates on every read, so the text is
            /// whatever the delegates return at that moment; the two visibility properties call
            /// them again.
            /// </summary>
            public string Title => titleFunc.Invoke();
            public string Description => descriptionFunc.Invoke();

            public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);
            public bool IsDescriptionVisible => !string.IsNullOrWhiteSpace(Description);

            private List<SetupViewModel.CheckButtonAdapter> elements;
            public List<SetupViewModel.CheckButtonAdapter> Elements { get => elements ??= new List<SetupViewModel.CheckButtonAdapter>(); set => SetProperty(ref elements, value); }

            public ChoiceOptionAdapter(Func<string> title, Func<string> description, List<SetupViewModel.CheckButtonAdapter> elements)
            {
                titleFunc = title;
                descriptionFunc = description;
                Elements = elements;
            }
        }
    }
}
