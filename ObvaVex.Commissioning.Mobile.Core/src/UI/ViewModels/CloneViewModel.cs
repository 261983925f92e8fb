/*
 * Saves the current parameter set as a named clone configuration file in the personal
 * configurations folder. Clone runs all of its steps inside a loading operation. It stops if the
 * first monitoring pass has not completed. Otherwise it asks for a name, prefilled with a
 * generated default, and rejects an empty name or one that carries a directory or an extension. It
 * asks before replacing an existing ".stclone" file of that name, then passes the bare name to the
 * workspace, which performs the save.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class CloneViewModel : BaseMobileNavigableViewModel
    {
        #region Operational Logic ------------------------------------------------------------

        /// <summary>
        /// Saves the clone configuration to a local file
        /// </summary>
        public void Clone()
        {
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);
            IoC.Instance.Resolve<ILoadingService>().ExecuteOperationAsync(operation, () =>
            {
                //Check list of parameters is filled
                if (!MobileWorkspace.Current.FirstMonitoringCompleted)
                {
                    //Display message
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Warning));
                    // Nothing is written here, because the parameter values are not yet known; the
                    // user has to wait and call Clone again.
                    return;
                }

                //Get filename from client
                string filename = DialogService.RequestInput(new DialogInputSettings(string.Format(ApplicaStrings.InsertConfigurationName, ApplicaStrings.Clone.ToLower()), 
                    string.Format(ApplicaStrings.SaveConfiguration, ApplicaStrings.Clone.ToLower()), DialogInputType.Default, ApplicaStrings.Name, null)
                {
                    // The generated name is preselected, so the user can accept it as it is or
                    // replace it by typing.
                    DefaultValue = MobileWorkspace.Current.GenerateDefaultConfigurationName(),
                    IsTextSelected = true
                });

                //Check operation
                if (filename == null) return;

                //Check filename
                if (filename != Path.GetFileNameWithoutExtension(filename) || filename == "")
                {
                    // Reached for an empty name, or when stripping the directory and extension
                    // changes the name; for example "dir/cfg" and "cfg.txt" both reduce to "cfg"
                    // and so fail the comparison.
                    DialogService.ShowMessageAsync(new DialogMessageSettings(string.Format(ApplicaStrings.InvalidConfigurationName, ApplicaStrings.Clone.ToLower()), null, DialogMessageType.Error), 2000);
                    // Nothing is saved; the user has to start Clone again to enter a different
                    // name.
                    return;
                }

                //Check filename file exist
                if (File.Exists(ObvaVex.Utils.PathUtils.Combine(
                        MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder,
                        filename + ".stclone")))
                {
                    //Ask to replace local file
                    var localFileExists = new DialogMessageSettings(
                        string.Format(ApplicaStrings.LocalConfigurationAlreadyExist, Resources.ApplicaStrings.Clone.ToLower(), filename) +
                        Environment.NewLine + ApplicaStrings.ReplaceRequest,
                        null, DialogMessageType.Question, DialogButton.YesNo);

                    //Replace
                    if (DialogService.ShowMessage(localFileExists) == DialogResult.No) return;
                }

                //Save clone configuration to config file
                MobileWorkspace.Current.SaveCloneConfiguration(filename);

            });
        }

        #endregion
    }
}
