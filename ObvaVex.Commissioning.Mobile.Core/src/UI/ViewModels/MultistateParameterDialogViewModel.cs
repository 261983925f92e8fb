/*
 * Presents a multistate parameter as a single-choice list. The constructor builds one CustomItem
 * for each entry that the multistate service returns, and every item shares this model's
 * TapCommand. ExecuteTap leaves only the tapped item selected. SetVariableFromView maps the
 * selected item's key back to a value through the same service.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
	public class MultistateParameterDialogViewModel : BaseParameterDialogViewModel
	{

		public string MultistateValue => Parameter.MultistateValue ?? string.Empty;

		private List<CustomItem> valueList;
		public List<CustomItem> ValueList
		{
			// Until a list is assigned, each read returns a new empty list, and that list is not
			// stored.
			get { return valueList ?? (new List<CustomItem>()); }
			set { SetProperty(ref valueList, value); }
		}

		private int valuePosition;
		public int ValuePosition
		{
			get { return valuePosition; }
			set { SetProperty(ref valuePosition, value); }
		}

		private DelegateCommand<CustomItem> tapCommand;
		public ICommand TapCommand
		{
			get { return tapCommand ?? (tapCommand = new DelegateCommand<CustomItem>(ExecuteTap)); }
		}

		public MultistateParameterDialogViewModel(Parameter parameter, System.Func<System.Threading.Tasks.Task> onOk, ManualResetEvent manualResetEvent) : base(parameter, onOk, manualResetEvent)
		{
			if (Parameter == null)
				return;

			// An item starts selected only when ParseAndConvertValue returns a blank string for
			// its key and the parsed result equals the parameter's current ValueUnion.
			ValueList = MultistateService.GetMultistateValues(Parameter).Select(d => new CustomItem()
			{
				Text = d.Value,
				Value = d.Key,
				TapCommand = this.TapCommand,
				IsSelected = string.IsNullOrWhiteSpace(parameter.ParseAndConvertValue(d.Key, false, out var parsed)) ?
														parsed.Equals((Parameter.ValueUnion))
														: false,
			}).ToList();
			this.Value = Parameter.MultistateValue ?? Parameter.Data.Value ?? string.Empty;
			this.Value = Value.Trim('\'');
		}

		public override void SetVariableFromView()
		{
			if (Parameter == null)
				return;

			if (Parameter.PropertyHasError(nameof(Value)))
				return;

			// The first selected item's key is used; when no item is selected, null is passed to
			// GetValueFromEnum.
			MobileWorkspace.Current.SetParameterValue(Parameter, MultistateService.GetValueFromEnum(Parameter.Name, ValueList.FirstOrDefault(i => i.IsSelected)?.Value));
		}

		private void ExecuteTap(CustomItem item)
		{
			// Clears every other item while setting the tapped one, so the list keeps a single
			// selection.
			ValueList.ForEach(i => i.IsSelected = i == item);
		}

		public class CustomItem : NotificableEntity
		{
			public string Text { get; set; }
			public string Value { get; set; }

			private bool isSelected = false;
			public bool IsSelected
			{
				get { return isSelected; }
				set { SetProperty(ref isSelected, value); }
			}

			public ICommand TapCommand { get; set; }
		}

	}

}
