/*
 * Carries the text, input values and result for a custom input dialog. The constructor only stores
 * its arguments, and each visibility flag is true when its text is not blank.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class RequestCustomInputViewModel : NotificableEntity
	{
		#region PROPERTIES

		public ManualResetEvent ManualResetEvent { get; set; }

		public CancellationToken? Token { get; set; }


		/// <summary>
		/// These are auto-properties, so changing them after construction raises no change
		/// notification for them or for their visibility flags.
		/// </summary>
		public string Title { get; set; }

		public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

		public string Message { get; set; }
		
		public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

		public string Subtitle1 { get; set; }

		public bool IsSubtitle1Visible => !string.IsNullOrWhiteSpace(Subtitle1);

		public string Subtitle2 { get; set; }

		public bool IsSubtitle2Visible => !string.IsNullOrWhiteSpace(Subtitle2);

		public string Value1 { get; set; } = string.Empty;

		/// <summary>
		/// Result holds a text and a flag as a nullable pair, so a missing result is distinct from
		/// an empty one.
		/// </summary>
		public (string, bool)? Result { get; set; }
		
		public bool Value2 { get; set; }

		public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

		public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

		#endregion PROPERTIES

		#region CONTRUCTORS

		public RequestCustomInputViewModel(string message, string title, string subtitle1, string subtitle2, ManualResetEvent manualResetEvent)
		{
			this.Title = title;
			this.Message = message;
			this.Subtitle1 = subtitle1;
			this.Subtitle2 = subtitle2;
			this.ManualResetEvent = manualResetEvent;
		}

		#endregion CONTRUCTORS

		#region FIELDS

		/// <summary>
		/// Button texts default to the localized Ok and Cancel; setting either one to blank hides
		/// its button.
		/// </summary>
		public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;

		public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

		#endregion FIELDS
	}

}
