using System;
using ObvaVex.Utils;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class HtmlManualViewModel : WebContentViewModel
    {
        /// <summary>
        /// Represents the action that will show to the user when the HtmlPage cannot be initialized
        /// </summary>
        public Action ErrorAction { get; set; }

        /// <summary>
        /// Updates url of this ViewModel
        /// </summary>
        /// <param name="path">Base path of HTML pages</param>
        public void UpdateUrl(string path)
        {
            WebContentUrl = "file://" + PathUtils.Combine(path, "index.htm");
            ManageWebService = false;
        }

        /// <summary>
        /// Updates url of this ViewModel
        /// </summary>
        /// <param name="filePath">Path to the html file</param>
        /// <param name="bookmark">Bookmark to jump to</param>
        public void UpdateUrl(string filePath, string bookmark)
        {
            WebContentUrl = "file://" + filePath + "#" + bookmark;
            ManageWebService = false;
        }

        public void UpdateDomain(string domain)
        {
            Domain = "file://" + domain;
        }

        public override void ShowLoading()
        {
            ObvaVex.IoC.Instance.Resolve<IPopupService>()?.ShowProgress(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1));
            base.ShowLoading();
        }

        public override void HideLoading()
        {
            base.HideLoading();
            ObvaVex.IoC.Instance.Resolve<IPopupService>()?.HideProgress();
        }

        public override void OnError()
        {
            base.OnError();
            if (ErrorAction != null)
                ErrorAction();
        }
    }
}
