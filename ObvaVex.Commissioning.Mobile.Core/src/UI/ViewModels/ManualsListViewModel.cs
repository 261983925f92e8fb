/*
 * Shows a browsable list of manuals taken from MobileWorkspace.Current.Manuals, wrapping each in a
 * ManualAdapter and sorting so the back entry comes first, then folders, then documents. Opening a
 * folder either opens its single index page as an embedded HTML manual, or has the workspace load
 * that folder and reloads the list. Opening a document dispatches on its type: PDFs go to an
 * external opener, HTML to the embedded viewer, and links to the browser. Leaving the page resets
 * the workspace to the root folder while a connection exists.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ManualsListViewModel : BaseMobileNavigableViewModel
    {
        #region Fields
        /// <summary>
        /// While this is null, LoadList treats the call as the first load and asks the workspace
        /// for the root folder.
        /// </summary>
        private List<ManualAdapter> manuals;

        private bool isOnRootFolder;
        #endregion

        #region Functions
        /// <summary>
        /// Records the document type in analytics first; the analytics service may be absent, hence
        /// the null-conditional calls.
        /// </summary>
        public static void ExecuteOpenDocument(ManualAdapter manualAdapter) //Open document
        {
            var firebaseAnalytics = IoC.Instance.Resolve<IFirebaseAnalyticsService>();

            firebaseAnalytics?.PutString($"pribero_OpenDocument_ext", $"{manualAdapter.Manual.Type}");
            firebaseAnalytics?.LogEvent($"Action_OpenDocument");

            // Folders (type NONE) match no case and are ignored here.
            switch (manualAdapter.Manual.Type)
            {
                case Manual.ManualType.PDF: //show with external viewer for security reasons
                    IoC.Instance.Resolve<IPdfOpener>().OpenPDF(manualAdapter.Manual.Path);
                    break;
                case Manual.ManualType.HTML: //show embedded
                    var set_webView = IoC.Instance.Resolve<HtmlManualViewModel>();
                    // For an adapter built from a folder, fileName was never set, so after
                    // ExecuteOpenFolder retypes it as HTML, Name is null and the title falls back
                    // to the Manual's name.
                    set_webView.PageTitle = manualAdapter.Name ?? manualAdapter.Manual?.Name;
                    set_webView.UpdateUrl(manualAdapter.Manual.Path);
                    set_webView.UpdateDomain(MobileWorkspace.Current.Paths.DocumentsFolder); //Allow path changes
                    set_webView.Appear();
                    break;
                case Manual.ManualType.LINK: //show website using the embedded programs
                    string url = System.IO.File.ReadAllText(manualAdapter.Manual.Path);
                    if (!url.StartsWith("http"))
                    {
                        url = "https://" + url;
                    }
                    // Only an absolute URI is opened; otherwise a warning popup is shown without
                    // awaiting it.
                    if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                    {
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            // OpenAsync is not awaited, so the method returns before the browser
                            // opens.
                            Browser.OpenAsync(uri, BrowserLaunchMode.External); //External because embedded is limited
                        }
                        else
                        {
                            Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                        }
                    }
                    else
                    {
                        _ = IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.InvalidUrl, DialogMessageType.Warning)); //Do fire and forget
                    }
                    break;
            }
        }

        public void ExecuteOpenFolder(ManualAdapter manualAdapter)
        {
            // Any exception while looking for an index page is swallowed, and the folder is then
            // browsed normally.
            try
            {
                // If exactly one matching index file exists and this is not the back entry, the
                // folder is shown as one HTML manual instead of a listing.
                string[] set_indices = System.IO.Directory.GetFiles(manualAdapter.Path, "*index.htm");
                if (set_indices.Length == 1 && !manualAdapter.IsBackFolder)
                {
                    // This changes the shared Manual object in place, so IsFolder becomes false
                    // for this adapter from now on.
                    manualAdapter.Manual.Name = System.IO.Path.GetFileNameWithoutExtension(set_indices.First());
                    manualAdapter.Manual.Path = System.IO.Path.GetDirectoryName(set_indices.First());
                    manualAdapter.Manual.Type = ObvaVex.Commissioning.DataModels.Manual.ManualType.HTML;
                    ExecuteOpenDocument(manualAdapter);
                    return;
                }
            }
            catch (Exception e)
            {
            }
            // The workspace reloads its manuals for this path and LoadList then shows the new
            // contents.
            MobileWorkspace.Current.InitializeManuals(manualAdapter.Path);
            LoadList();
        }

        private void LoadList()
        {
            // Checks the field rather than the Manuals property, because reading Manuals creates
            // the list and would make this check false.
            if(manuals == null)
            {
                MobileWorkspace.Current.InitializeManuals(null); //Load root folder
            }
            // The sort is stable, so later keys take priority while earlier order is kept among
            // ties: [b.pdf, Folder, .., a.pdf] becomes [.., Folder, a.pdf, b.pdf].
            Manuals = MobileWorkspace.Current.Manuals
            .Select((manual) => new ManualAdapter(manual))
            .OrderBy((manualAdapter) => manualAdapter.Name).OrderByDescending((manualAdapter) => manualAdapter.IsFolder) //Sort alphabetically
            .OrderByDescending((manualAdapter) => manualAdapter.IsBackFolder).ToList(); //Back folder at top
            //Sequence of sorters matter
        }
        #endregion

        #region Public properties
        public List<ManualAdapter> Manuals
        {
            // Reading this creates and stores an empty list when none exists, which also affects
            // LoadList's first-load check.
            get => manuals ?? (manuals = new List<ManualAdapter>());
            set => SetProperty(ref manuals, value);
        }
        public bool IsOnRootFolder
        {
            get => isOnRootFolder;
            private set
            {
                if (SetProperty(ref isOnRootFolder, value))
                {
                    OnPropertyChanged(nameof(IsOnRootFolder));
                }
            }
        }

        #endregion
        private string breadcrumbText;

        public string BreadcrumbText
        {
            get => breadcrumbText;
            set { SetProperty(ref breadcrumbText, value); }
        }

        #region Overrides

        #region Properties

        /// <summary>
        /// Wraps a Manual for the list, choosing the display name and icon from whether it is a
        /// file, a folder or the back entry.
        /// </summary>
        public class ManualAdapter
        {
            public Manual Manual { get; }
            public bool IsFolder => Manual.Type == Manual.ManualType.NONE;
            public bool IsBackFolder => Manual.IsBackFolder;
            public string Path { get; }
            /// <summary>
            /// Files show Manual.Name, folders show the last '/' segment of their path, and back
            /// folders show "..".
            /// </summary>
            public string Name
            {
                get
                {
                    if (!IsFolder)
                    {
                        return fileName;
                    }
                    if (!IsBackFolder)
                    {
                        return folderName;
                    }
                    return backFolderName;
                }
            }
            /// <summary>
            /// The back entry is checked first, then folder versus document.
            /// </summary>
            public string LeftIcon
            {
                get
                {
                    if (!IsBackFolder)
                    {
                        if (!IsFolder)
                        {
                            return "ic_menu_documents.png";
                        }
                        return "ic_folder.png";
                    }
                    return "ic_parent_folder.png";
                }
            }


            private string fileName;
            private string folderName;
            private string backFolderName;

            public ManualAdapter(Manual manual)
            {
                backFolderName = "..";
                Manual = manual;
                Path = manual?.Path;
                // Manual is checked before IsFolder is read, so a null manual does not reach
                // Manual.Type here.
                string set_path = manual?.Path?.Split('/').Last();
                if(Manual == null || IsFolder)
                {
                    folderName = set_path;
                    return;
                }
                fileName = Manual.Name;
            }
        }

        #endregion

        /// <summary>
        /// The list is rebuilt before the base Appear runs.
        /// </summary>
        public override void Appear() //Appears again, Re-download list
        {
            LoadList();
            base.Appear();
        }
        public override void Release()
        {
            base.Release();
            // Runs only while a connection exists; with ConnectionType.NONE the workspace keeps
            // its current folder.
            if (MobileWorkspace.Current.ConnectionType != ConnectionType.NONE)
            {
                MobileWorkspace.Current.InitializeManuals(null); //Re-initialize manuals prior to navigate upwards
            }
        }

        #endregion
    }
}
