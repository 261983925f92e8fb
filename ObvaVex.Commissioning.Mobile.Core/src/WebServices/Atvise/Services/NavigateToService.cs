/*
 * Handles requests to change the displayed page. The page name is parsed into NavigateToPage, and
 * the matching view model is built and configured, mostly resolved from the container and
 * otherwise from MasterPageViewModel factories or ApplicationUtils. Appear is then called on it.
 * The response is shown when a view model comes back and notShown when it is null. That happens
 * for unparsable names, for pages that need an NFC or Bluetooth connection while another is
 * active, and for configuration paths outside the configurations folder. The parameter-list page
 * is shaped by the request's tags, search, paramList, multiTagManagement and title fields, and the
 * data pages by presetList.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components;
using ObvaVex.Components.ViewModels;
using ObvaVex.IoC;
using System;
using System.Linq;
using System.Net;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    /// <summary>
    /// This is the service called when an external app asks to change the current page displayed
    /// </summary>
    public class NavigateToService : IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            NavigateToDAL navigateToDAL = new NavigateToDAL();
            NavigateToRequest navigateToRequest = navigateToDAL.ReadAtviseRequestData(request);

            INavigableViewModel viewModel = CreateRequestedViewModel(navigateToRequest);

            // All configuration happens inside CreateRequestedViewModel before Appear, so the
            // properties set there are in place when the page is shown.
            if (viewModel != null) {
                viewModel.Appear();

                return new NavigateToResponse()
                {
                    result = NavigateToResponseResult.shown
                };
            }
            else {
                return new NavigateToResponse()
                {
                    result = NavigateToResponseResult.notShown
                };
            }
        }

        protected INavigableViewModel CreateRequestedViewModel(NavigateToRequest navigateToRequest)
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric strings. A name that
            // fails to parse, or a member with no case, ends at the final return null.
            if (Enum.TryParse(navigateToRequest.page, out NavigateToPage page)) {
                switch (page) {
                    case NavigateToPage.info:
                        InfoViewModel infoModel = IoC.Instance.Resolve<InfoViewModel>();
                        // The info page is opened on its device page.
                        infoModel.OnChangePage(infoModel.DevicePageIndex);
                        return infoModel;
                    case NavigateToPage.documents:
                        ManualsListViewModel manualsModel = IoC.Instance.Resolve<ManualsListViewModel>();
                        manualsModel.PageTitle = ApplicaStrings.Manuals;
                        return manualsModel;
                    case NavigateToPage.configuration:
                        ConfigurationsListViewModel configListModel = IoC.Instance.Resolve<ConfigurationsListViewModel>();
                        return configListModel;
                    case NavigateToPage.dateTime:
                        return IoC.Instance.Resolve<SetTimeViewModel>();
                    case NavigateToPage.nfcWrite:
                        // nfcWrite, nfcRead and changesList are only offered on an NFC connection.
                        // Otherwise null is returned, giving notShown.
                        if (MobileWorkspace.Current.ConnectionType != ConnectionType.NFC) { return null; }
                        // Read and write use the same popup type and differ only in Title and
                        // NfcRequest.
                        NfcPopupViewModel nfcWriteModel = IoC.Instance.Resolve<NfcPopupViewModel>();
                        nfcWriteModel.Title = ApplicaStrings.ApproachNFCToWrite;
                        nfcWriteModel.NfcRequest = NfcRequest.Write;
                        return nfcWriteModel;
                    case NavigateToPage.nfcRead:
                        if (MobileWorkspace.Current.ConnectionType != ConnectionType.NFC) { return null; }
                        NfcPopupViewModel nfcReadModel = IoC.Instance.Resolve<NfcPopupViewModel>();
                        nfcReadModel.Title = ApplicaStrings.ApproachNFCToRead;
                        nfcReadModel.NfcRequest = NfcRequest.Read;
                        return nfcReadModel;
                    case NavigateToPage.changesList:
                        if (MobileWorkspace.Current.ConnectionType != ConnectionType.NFC) { return null; }
                        return MasterPageViewModel.GetWriteParametersViewModel();
                    case NavigateToPage.paramsList:
                        // The parameter list is built by the factory and shown as a child page.
                        // Each optional request field below narrows it and hides the matching
                        // on-screen filter.
                        VariableListViewModel variableListViewModel = MasterPageViewModel.ParametersListViewModelFactory();
                        variableListViewModel.ShowInChildPage = true;

                        if (!string.IsNullOrWhiteSpace(navigateToRequest.tags)) {
                            // Tags are split on ';' and "(None)" is matched case-insensitively in
                            // the current culture and replaced by the localized untagged label.
                            // For example, "Temp;(None)" becomes ["Temp", Untagged].
                            string[] tagsList = navigateToRequest.tags.Split(";".ToCharArray());
                            for (int i = 0; i < tagsList.Length; ++i) {
                                if (tagsList[i].Equals("(None)", StringComparison.CurrentCultureIgnoreCase)) {
                                    tagsList[i] = CommissioningStrings.Untagged;
                                }
                            }
                            // The Enabled flag of every workspace tag is overwritten. Tags not
                            // named in the list are disabled, and the comparison with Name is
                            // exact. This changes shared workspace state, not just this view
                            // model.
                            foreach (ParameterTag tag in MobileWorkspace.Current.AvailableTags) {
                                tag.Enabled = tagsList.Contains(tag.Name.Invoke());
                            }
                            variableListViewModel.ShowFilterTags = false;
                        }

                        if (!string.IsNullOrWhiteSpace(navigateToRequest.search)) {
                            // The search text is stored on the workspace, not on the view model,
                            // so it stays set beyond this page.
                            MobileWorkspace.Current.SearchText = navigateToRequest.search;
                            variableListViewModel.ShowFilterTags = false;
                            variableListViewModel.ShowSearchFilterText = false;
                        }

                        // With the null-conditional, a null paramList makes the comparison false,
                        // so only a non-empty list applies a filter.
                        if (navigateToRequest.paramList?.Length > 0) {
                            variableListViewModel.OrderedParamFilter = navigateToRequest.paramList;
                            variableListViewModel.ShowFilterTags = false;
                        }

                        if (!string.IsNullOrWhiteSpace(navigateToRequest.multiTagManagement)) {
                            // The TryParse result is ignored. An unrecognized value leaves val at
                            // default(MultiTagType), and that default is still assigned to
                            // MultiTag.
                            Enum.TryParse(navigateToRequest.multiTagManagement, out MultiTagType val);
                            variableListViewModel.MultiTag = val;
                        }

                        if (!string.IsNullOrWhiteSpace(navigateToRequest.title)) {
                            variableListViewModel.PageTitle = navigateToRequest.title;
                        }

                        return variableListViewModel;
                    case NavigateToPage.data:
                        LogManagementViewModel logsViewModel = IoC.Instance.Resolve<LogManagementViewModel>();

                        if (!string.IsNullOrWhiteSpace(navigateToRequest.presetList)) {
                            // A non-blank presetList is split on ';', so "a;b" gives the filter
                            // ["a", "b"]. A blank one leaves PresetFilter as resolved.
                            logsViewModel.PresetFilter = navigateToRequest.presetList?.Split(';')?.ToArray();
                        }

                        return logsViewModel;
                    case NavigateToPage.dataFullscreen:
                        // The raw presetList string, possibly null or blank, is passed to
                        // ApplicationUtils unchanged.
                        return ApplicationUtils.StartFullscreen(navigateToRequest.presetList);
                    case NavigateToPage.home:
                        return MasterPageViewModel.DynamicUIViewModelFactory();
                    case NavigateToPage.setDevName:
                        // When the connection is not Bluetooth, break leaves the switch and
                        // reaches the final return null, just as the NFC cases return null
                        // directly.
                        if (MobileWorkspace.Current.ConnectionType != ConnectionType.BLUETOOTH) { break; }
                        return IoC.Instance.Resolve<SetDeviceNameViewModel>();
                    case NavigateToPage.setDevPass:
                        if (MobileWorkspace.Current.ConnectionType != ConnectionType.BLUETOOTH) { break; }
                        return IoC.Instance.Resolve<SetBlePasswordViewModel>();
                    case NavigateToPage.updateFW:
                        return IoC.Instance.Resolve<UploadFirmwareViewModel>();
                    case NavigateToPage.cloneParams:
                        return IoC.Instance.Resolve<CloneViewModel>();
                    case NavigateToPage.saveParams:
                        return IoC.Instance.Resolve<ConfigurationViewModel>();
                    case NavigateToPage.alarms:
                        return IoC.Instance.Resolve<AlarmListViewModel>();
                    case NavigateToPage.alarmsHistory:
                        AlarmListViewModel alarmsModel = IoC.Instance.Resolve<AlarmListViewModel>();
                        // If CmdHistoryPage is null, the plain alarm list is returned without
                        // switching to history.
                        alarmsModel.CmdHistoryPage?.Execute(null);
                        return alarmsModel;
                    case NavigateToPage.disconnect:
                        return IoC.Instance.Resolve<LogoutViewModel>();
                    case NavigateToPage.packetsManager:
                        return IoC.Instance.Resolve<PacketsManagerViewModel>();
                    case NavigateToPage.settings:
                        return IoC.Instance.Resolve<SettingsViewModel>();
                    case NavigateToPage.compareConfiguration: {
                        ParametersCompareViewModel parametersCompareViewModel = IoC.Instance.Resolve<ParametersCompareViewModel>();

                        // The request path is appended to the configurations folder. A path such
                        // as "../other" resolves outside that folder and is refused with null
                        // before any file is loaded.
                        string path = MobileWorkspace.Current.Paths.ConfigurationsFolder + "/" + navigateToRequest.path;
                        if (!IsInsideFolder(MobileWorkspace.Current.Paths.ConfigurationsFolder, path)) {
                            return null;
                        }
                        // The file is loaded through SecuredData and wrapped with the current
                        // workspace. UpdateChanges(false) is called before the view model is
                        // returned.
                        parametersCompareViewModel.CurrentConfiguration = new Configuration(SecuredData<ConfigurationData>.Load(path), MobileWorkspace.Current.Workspace);
                        parametersCompareViewModel.UpdateChanges(false);

                        return parametersCompareViewModel;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath, which resolves ".." segments. The trailing
        /// "/" on the root means a folder "/data/cfg" does not accept "/data/cfg2/x". The ordinal
        /// comparison requires the case to match exactly.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = System.IO.Path.GetFullPath(folder + "/");
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.Ordinal);
        }

    }
}
