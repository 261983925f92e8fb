/*
 * A single contract for every modal dialog the app shows: parameter editing, alarms,
 * confirmations, exports, graph limits, progress, typed inputs, messages, firmware and date
 * notices, NFC write prompts, and forms for plants, gateways and Red units. Each method is
 * asynchronous, so callers await the user's answer.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using ObvaVex.Commissioning.BusinessModels;
    using ObvaVex.Commissioning.Mobile.Red;
    using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
    using ObvaVex.Components.Services;

    public interface IPopupService
    {
        /// <summary>
        /// onOK is optional and returns a Task, so a confirmation step can run asynchronous work.
        /// </summary>
        Task EditParam(Parameter parameter, System.Func<Task> onOK = null);

        Task ShowAlarm(AlarmInfoModel alarmInfo);

        /// <summary>
        /// The result is a nullable bool, so it can carry a third outcome besides yes and no, and
        /// dialogButton defaults to OkCancel.
        /// </summary>
        Task<bool?> ConfirmChanges(string title, string subtitle1, string subtitle2, IEnumerable<string> elements1, IEnumerable<string> elements2, DialogButton dialogButton = DialogButton.OkCancel);

        /// <summary>
        /// The result is nullable and holds a string, an ExportType and an optional start and end
        /// date pair.
        /// </summary>
        Task<(string, ExportType, (System.DateTime, System.DateTime)?)?> ShowExport(ExportRequest request);

        Task<Extent> ShowLimits(Extent init);

        /// <summary>
        /// ShowProgress and HideProgress are separate calls, so each shown progress should be
        /// followed by a hide.
        /// </summary>
        Task ShowProgress(LoadingOperation operation);

        Task HideProgress();

        Task<string> RequestInput(DialogInputSettings settings);

        Task<int?> RequestInteger(DialogInputIntegerSettings settings);

        Task<T[]> SelectInput<T>(DialogInputSettings<T> settings);

        Task<DialogResult> ShowMessage(DialogMessageSettings settings);

        Task<string> ShowHSLSliders(string title, string defaultColor, bool showAlpha);

        Task ShowTroubleshootingMessage(DialogTroubleshootingSettings settings);

        Task<DialogResult> ShowFirmwareUpdate(DialogFirmwareUpdateSettings settings);

        Task<DialogResult> ShowSetDateNotify(DialogConfirmSettings settings, bool warningOnly = false);

        /// <summary>
        /// The message gets a timeout that defaults to 2000 milliseconds.
        /// </summary>
        Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000);

        Task AcceptMessage(string title, List<System.Func<string>> elements);

        Task<bool> ShowNFCWriteNotify();

        /// <summary>
        /// Takes checkbox labels mapped to their initial states and returns a dictionary of labels
        /// to bools.
        /// </summary>
        Task<Dictionary<string, bool>> RequestMultipleCheckbox(string message, string title, Dictionary<string, bool> checkboxDatas);

        Task<List<string>> RequestMultipleInput(string message, string title, List<EntryInputData> entryInputDatas);

        /// <summary>
        /// This overload adds a label and an icon source to the same multiple-input form.
        /// </summary>
        Task<List<string>> RequestMultipleInput(string message, string title, string label, string sourceIcon, List<EntryInputData> entryInputDatas);

        Task<(string valueReturn, bool emailselected)?> RequestCustomInput(string message, string title, string subtitle1, string subtitle2);

        Task<(string plant, string community)?> CustomRequest(string message, string title, List<Usercommunitiestree> nodes);

        Task<(List<string>, bool gateway)?> RequestNewGateway(string message, string title, List<EntryInputData> entryInputDatas);

        /// <summary>
        /// Offers a list of Red models with an optional preselected one and returns the chosen
        /// model, a description and a rescan flag, or null.
        /// </summary>
        Task<(RedModel model, string description, bool rescan)?> RequestNewRedUnit(System.Collections.Generic.IEnumerable<RedModel> models, RedModel preSelected = null);
    }
}
