/*
 * Holds the shared state for a dialog that edits one Parameter. Each subclass calls this
 * constructor, which stores the parameter and then derives the star and read-only flags from it.
 * The subclass then fills Value or its own typed fields and implements SetVariableFromView to
 * write the edited value back. Display text such as Title, Description and MinMax is read from the
 * parameter on every access, and the multistate service is resolved lazily from the IoC container.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Entities;
using ObvaVex.IoC;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public abstract class BaseParameterDialogViewModel : NotificableEntity
	{

		#region PRIVATE FIELDS

		private MultistateService multistateService;

		#endregion PRIVATE FIELDS



		#region PROPERTIES

		public MultistateService MultistateService
		{
			// Resolved on first access and cached in the field, so later reads reuse the same
			// instance.
			get { return multistateService ?? (multistateService = IoC.Instance.Resolve<MultistateService>()); }
		}

		public Func<Task> OnOk { get; set; }

		public bool IsReadOnly { get; set; }

		public bool IsNotReadOnly { get; set; }

		public string Title => Parameter.Name ?? string.Empty;

		public string Description => Parameter.Description ?? string.Empty;

		private string value;
		public string Value
		{
			get { return value ?? string.Empty; }
			set { SetProperty(ref this.value, value); }
		}

		public bool ShowStar { get; set; }

		public bool IsStarred
		{
			// Reads false for any parameter that is not a ProfileParameter, because ShowStar is
			// false then.
			get => Parameter.IsStarred && ShowStar;
			set
			{
				Parameter.IsStarred = value;
				OnPropertyChanged(nameof(IsStarred));
				// IsNotStarred is computed from the same flag, so it is notified here too.
				OnPropertyChanged(nameof(IsNotStarred));
			}
		}

		public bool IsNotStarred => !Parameter.IsStarred && ShowStar;

		public Parameter Parameter { get; set; }

		public ManualResetEvent ManualResetEvent { get; }

		public bool IsMinMax { get; set; }

		public string MinMax
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(Parameter?.Limits))
					return Parameter?.Min?.Value + ".." + Parameter?.Max?.Value;

				return string.Empty;
			}
		}

		private string okButtonText = ApplicaStrings.Ok;
		public string OkButtonText
		{
			get { return okButtonText; }
			set { SetProperty(ref okButtonText, value); }
		}
		private string cancelButtonText = ApplicaStrings.Cancel;
		public string CancelButtonText
		{
			get { return cancelButtonText; }
			set { SetProperty(ref cancelButtonText, value); }
		}

		#endregion PROPERTIES

		#region CONTRUCTORS

		public BaseParameterDialogViewModel(Parameter parameter, Func<Task> onOk, ManualResetEvent manualResetEvent)
		{
			OnOk = onOk;
			Parameter = parameter;
			ManualResetEvent = manualResetEvent;
			// Parameter must be assigned before this line and before SelectContentType, because
			// both read it.
			ShowStar = Parameter is ProfileParameter ? true : false;

			SelectContentType();
		}

		private void SelectContentType()
		{
			// With no parameter, IsReadOnly, IsNotReadOnly and IsMinMax all stay false.
			if (this.Parameter == null)
				return;

			if (!this.Parameter.ReadOnly)
			{
				IsNotReadOnly = true;
				IsReadOnly = false;

				if (!string.IsNullOrWhiteSpace(this.Parameter.Limits))
				{
					// Limits only mark a range for writable parameters; a read-only parameter
					// never sets IsMinMax.
					IsMinMax = true;
				}
			}
			else
			{
				IsNotReadOnly = false;
				IsReadOnly = true;
			}
		}
		#endregion CONTRUCTORS


		#region PUBLIC METHODS

		public abstract void SetVariableFromView();

		#endregion PUBLIC METHODS
	}
}
