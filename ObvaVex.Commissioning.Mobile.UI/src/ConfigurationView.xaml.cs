/*
 * Runs the view model's Configuration step through TaskUtils.DoAction, tagged with the method
 * name, each time this fake-navigable view appears.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Utils;
using ObvaVex.Mobile.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
	/// <summary>
	/// Represents the configuration view.
	/// </summary>
	public class ConfigurationView : FakeNavigableView<ConfigurationViewModel>
	{
		#region [ Life Cycle ]

		protected override void OnAppear()
		{
			TaskUtils.DoAction(() => this.ViewModel.Configuration(), nameof(this.OnAppear));
		}
		#endregion
	}
}
