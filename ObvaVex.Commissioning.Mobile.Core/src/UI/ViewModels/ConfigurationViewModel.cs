/*
 * Saves the current configuration under a name the user chooses. It first checks the workspace's
 * monitoring state, then prompts for a name prefilled with a generated default. It rejects names
 * that are not bare file names and confirms before replacing an existing local file. Only then
 * does it pass the name to the workspace's save request.
 */
using System;
using System.IO;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ConfigurationViewModel : BaseMobileNavigableViewModel
    {
        public void Configuration()
        {
            // Saving is refused until the workspace reports that its first monitoring has
            // completed.
            if (!MobileWorkspace.Current.FirstMonitoringCompleted)
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InitializingParameters,
                    DialogMessageType.Information, DialogButton.OK));
                return;
            }
            string name = DialogService.RequestInput(new DialogInputSettings(string.Format(ApplicaStrings.InsertConfigurationName, CommissioningStrings.Configuration.ToLower()), 
                string.Format(ApplicaStrings.SaveConfiguration, CommissioningStrings.Configuration.ToLower()), DialogInputType.Default, ApplicaStrings.Name)
            {
                DefaultValue = MobileWorkspace.Current.GenerateDefaultConfigurationName(),
                IsTextSelected = true
            });

            // A null result means the input dialog was dismissed, so nothing is saved.
            if (name == null)
            {
                return;
            }

            // Stripping the directory and extension must leave the name unchanged, so "Pump.v2"
            // (which becomes "Pump") and "a/b" (which becomes "b") both fail.
            if (name != Path.GetFileNameWithoutExtension(name) || name == "")
            {
                DialogService.ShowMessageAsync(new DialogMessageSettings(string.Format(ApplicaStrings.InvalidConfigurationName, CommissioningStrings.Configuration.ToLower()),
                    null, DialogMessageType.Error, DialogButton.OK), 2000);
                return;
            }

            // Answering No to the replace question abandons the save, while Yes continues to the
            // save request.
            if (File.Exists(PathUtils.Combine(MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder, name + ".stconfiguration")))
            {
                if (DialogService.ShowMessage(new DialogMessageSettings(
                    string.Format(ApplicaStrings.LocalConfigurationAlreadyExist, CommissioningStrings.Configuration.ToLower(), name) + Environment.NewLine + ApplicaStrings.ReplaceRequest,
                        null, DialogMessageType.Question, DialogButton.NoYes)) == DialogResult.No)
                    return;
            }

            MobileWorkspace.Current.SaveCloudConfigurationRequest(name);
        }
    }
}
