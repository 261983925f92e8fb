/*
 * Handles an open-document request. It resolves the request to a file in the workspace documents
 * folder and opens it through the manuals list view model. On success it returns an empty header
 * object; otherwise it returns a 501 object naming the keyword, path and bookmark. A nonblank
 * keyword takes priority, and in that case the path is never tried. Any exception during resolving
 * or opening makes the helper return false, which leads to the 501 reply.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;

using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Newtonsoft.Json;
using System.Globalization;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class OpenDocumentService : IAtviseResponseService
	{
		/// <summary>
		/// Gets an Atvise compatible response based od the specified request
		/// </summary>
		public object ComposeAtviseResponse(HttpListenerRequest request) 
		{
            OpenDocumentDAL req = new OpenDocumentDAL();
            OpenDocumentRequest xmlreq = req.ReadAtviseRequestData(request);

            // On success there is no secondary content, so statusCode 0 and empty strings are
            // returned.
            if (CreateRequestedViewModel(xmlreq))
            {
                //No secundary Content Exists. Return empty header.
                return new
                {
                    contentType = "",
                    statusCode = 0,
                    secondaryContent = ""
                };
            }

            return new
            {
                statusCode = 501,
                message = "[OpenDocumentRequest] Unhandled keyword: " + xmlreq.keyword + " or path: " + xmlreq.path + " or bookmark: " + xmlreq.bookmark
            };
        }

        /// <summary>
        /// Creates the correct view in the app using the request
        /// </summary>
        /// <param name="openDocumentRequest"></param>
        /// <returns>True if view is created succesfully</returns>
        protected bool CreateRequestedViewModel(OpenDocumentRequest openDocumentRequest)
        {
            // Every failure path, thrown or not, comes back as false.
            try
            {
                // Load Keywords
                if (!String.IsNullOrWhiteSpace(openDocumentRequest.keyword))
                {
                    // Gives e.g. "de", which is compared below against lowercased tags such as
                    // "lang_de".
                    string curLang = CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

                    // Loads the catalog ".filesInfo.txt" from the documents folder on every
                    // request. If the file is missing or unreadable, the exception is caught and
                    // false is returned.
                    WorkspacePackageProvider.PacketFileInfoResponse keywords = JsonConvert.DeserializeObject<WorkspacePackageProvider.PacketFileInfoResponse>(File.ReadAllText(Path.Combine(MobileWorkspace.Current.Paths.DocumentsFolder, ".filesInfo.txt")));

                    // Tries four tiers in order: an entry tagged with the current UI language,
                    // then lang_default, then lang_en, then an untagged entry. Keywords are split
                    // on ',' and matched exactly and case-sensitively. A tier whose first match
                    // has a null PacketPath falls through to the next tier.
                    var targetFile = keywords.FileListInfo.FirstOrDefault(info => info.Keywords?.Split(',').Contains(openDocumentRequest.keyword) == true && info.Tags?.Split(',').Any(t => t.ToLowerInvariant() == "lang_" + curLang) == true)?.PacketPath ??
                                     keywords.FileListInfo.FirstOrDefault(info => info.Keywords?.Split(',').Contains(openDocumentRequest.keyword) == true && info.Tags?.Split(',').Any(t => t.ToLowerInvariant() == "lang_default") == true)?.PacketPath ??
                                     keywords.FileListInfo.FirstOrDefault(info => info.Keywords?.Split(',').Contains(openDocumentRequest.keyword) == true && info.Tags?.Split(',').Any(t => t.ToLowerInvariant() == "lang_en") == true)?.PacketPath ??
                                     keywords.FileListInfo.FirstOrDefault(info => info.Keywords?.Split(',').Contains(openDocumentRequest.keyword) == true && string.IsNullOrWhiteSpace(info.Tags))?.PacketPath;

                    if(targetFile == null)
                    {
                        return false;
                    }

                    // Strips leading separators so that e.g. "/manuals/a.pdf" becomes
                    // "manuals/a.pdf" and is joined below the documents folder as a relative path.
                    targetFile = targetFile.TrimStart(Path.DirectorySeparatorChar);
                    targetFile = targetFile.TrimStart(Path.AltDirectorySeparatorChar);

                    return OpenDocument(PathUtils.Combine(MobileWorkspace.Current.Paths.DocumentsFolder, targetFile));
                }


                if (!String.IsNullOrWhiteSpace(openDocumentRequest.path))
                {
                    string documentsFolder = MobileWorkspace.Current.Paths.DocumentsFolder;
                    string targetPath = PathUtils.Combine(documentsFolder, openDocumentRequest.path);

                    // Rejects paths that normalize outside the folder. For example, folder "/docs"
                    // with path "../etc/a.pdf" resolves to "/etc/a.pdf" and gives false.
                    if (!IsInsideFolder(documentsFolder, targetPath))
                    {
                        return false;
                    }

                    return OpenDocument(targetPath);
                }
                
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the root gets a trailing separator so that "/docs"
        /// does not also match "/docs2/x". The comparison is ordinal and case-sensitive. An empty
        /// folder stands for the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                root += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(root, StringComparison.Ordinal);
        }

        protected bool OpenDocument(string targetFilePath)
        {
            try
            {
                if (!File.Exists(targetFilePath))
                    return false;

                Manual manual = new Manual();

                // Takes the text after the last '.', lowercased, so "Guide.PDF" yields "pdf". A
                // name with no dot yields the whole name and falls to default.
                switch (targetFilePath.ToLower().Split('.').Last())
                {
                    case "htm":
                    case "html":
                        manual.Type = Manual.ManualType.HTML;
                        manual.Name = Path.GetFileNameWithoutExtension(targetFilePath);
                        // For HTML, Path is the containing directory, e.g. "/docs/m" for
                        // "/docs/m/guide.html"; PDF and link entries keep the full file path.
                        manual.Path = Path.GetDirectoryName(targetFilePath);
                        break;

                    case "pdf":
                        manual.Type = Manual.ManualType.PDF;
                        manual.Name = Path.GetFileNameWithoutExtension(targetFilePath);
                        manual.Path = targetFilePath;
                        break;

                    case "link":
                        manual.Type = Manual.ManualType.LINK;
                        manual.Name = Path.GetFileNameWithoutExtension(targetFilePath);
                        manual.Path = targetFilePath;
                        break;
                    default:
                        return false;
                }

                // Open definitive doc
                ManualsListViewModel.ExecuteOpenDocument(new ManualsListViewModel.ManualAdapter(manual));
                // Returns true once the document is handed over; any exception from opening it is
                // caught and gives false.
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
