/*
 * Edits a text parameter. The constructor loads the stored value with its surrounding single
 * quotes trimmed, and SetVariableFromView wraps the edited text in single quotes again before
 * writing it.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class TextParameterDialogViewModel : BaseParameterDialogViewModel
	{
		/// <summary>
		/// The placeholder text comes from the localized InsertText resource.
		/// </summary>
		public string PlaceholderTextLabel => Resources.ApplicaStrings.InsertText;

		private bool errorExists;
		public bool ErrorExists
		{
			get { return errorExists; }
			set
			{
				if (SetProperty(ref errorExists, value))
				{
					OnPropertyChanged(nameof(ErrorExists));
				}
			}
		}

		private string error;
		public string Error
		{
			get { return error ?? string.Empty; }
			set { SetProperty(ref error, value); }
		}

		public string UoM => Parameter.UoMSymbol ?? string.Empty;

		public TextParameterDialogViewModel(Parameter parameter, System.Func<System.Threading.Tasks.Task> onOk, ManualResetEvent manualResetEvent) : base(parameter, onOk, manualResetEvent)
		{
			if (Parameter == null)
				return;

			this.Value = Parameter.MultistateValue ?? Parameter.Data?.Value ?? string.Empty;
			// Trim removes every leading and trailing quote, so "'abc'" becomes "abc".
			this.Value = Value.Trim('\'');
		}

		public override void SetVariableFromView()
		{
			if (Parameter == null)
				return;

			if (Parameter.PropertyHasError(nameof(Value)))
				return;

			// For example, "abc" is written as "'abc'".
			MobileWorkspace.Current.SetParameterValue(Parameter, "'" + Value + "'");
		}
	}

}
