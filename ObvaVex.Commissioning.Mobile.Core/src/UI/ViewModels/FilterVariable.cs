/*
 * Mutable data for one loggable variable: selection, visibility, name, descriptions, owning log
 * and colour. FilterVariableViewModel writes its edits straight into this object.
 */
namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class FilterVariable
    {
        #region Properties

        public bool IsSelected { get; set; }

        public bool IsVisibile { get; set; }

        public string VariableName { get; set; }

        public string VariableDescription { get; set; }

        public string VariableDescriptionCustom { get; set; }

        public string LogMeaningfulName { get; set; }

        public string LogName { get; set; }

        public string Color { get; set; }

        #endregion Properties
    }
}
