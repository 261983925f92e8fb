/*
 * Adapts one entry of a slash-separated configuration browser list. An entry is either a
 * configuration file, when Configuration is set, or a folder, when it is null; IsBackFolder marks
 * the ".." entry. The constructor derives ParentPath by cutting off the last segment and making
 * sure the result contains "/configurations". Name, LeftIcon and TargetPath each choose their
 * value from those flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.ViewModels;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public class ConfigurationListView_ElementAdapter : BaseViewModel
    {
        /// <summary>
        /// Every ".." entry shares this one static name.
        /// </summary>
        static OrdinableString backFolder = new OrdinableString("..");
        OrdinableString fileName;
        OrdinableString folderName;

        /// <summary>
        /// Being a folder is derived solely from a null Configuration.
        /// </summary>
        public bool IsFolder => Configuration == null;
        public bool IsBackFolder { get; set; } = false;
        public bool IsRootFolder { get; set; } = false;
        public bool CanDelete { get; private set; } = false;

        public string Path { get; }

        public string ParentPath { get; }

        public string TargetPath
        {
            get
            {
                // Cuts the last segment off ParentPath and ensures "/configurations". For example,
                // the path "root/a/configurations/sub/file" gives ParentPath
                // "root/a/configurations/sub", and a back entry then targets
                // "root/a/configurations".
                string fileFolderPath = ParentPath.Split(new[] { $"/{ParentPath.Split('/').Last()}" }, StringSplitOptions.None)[0];
                string configFolderPath = fileFolderPath.Contains("/configurations") ? fileFolderPath : $"{fileFolderPath}/configurations";

                if (IsBackFolder)
                    return configFolderPath;

                return Path;
            }
        }

        public OrdinableString Name
        {
            get
            {
                if (!IsFolder)
                    return fileName;

                if (!IsBackFolder)
                    return folderName;

                return backFolder;
            }
        }

        public string Version
        {
            get
            {
                // Any exception while deriving the version yields an empty string.
                try
                {
                    if (Type != ConfigurationType.Factory)
                    {
                        // Takes the file-name part of the path returned for level 1, keeps the
                        // text after its last underscore and strips leading 'v' characters; for
                        // example, "pkg_v1.2" gives "1.2".
                        string[] auxVer = System.IO.Path.GetFileName(DirectoryUtils.GetParentFullPathExtended(Path, 1)).Split('_');
                        return auxVer[auxVer.Length - 1].TrimStart('v');
                    }

                    return string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string LeftIcon
        {
            get
            {
                if (!IsBackFolder)
                {
                    if (!IsFolder)
                        return "ic_configuration.png";
                    else
                        return "ic_folder.png";
                }

                return "ic_parent_folder.png";
            }
        }

        public ConfigurationType Type { get; private set; }

        public Configuration Configuration { get; }

        public Func<ConfigurationListView_ElementAdapter, Dictionary<string, Action<ConfigurationListView_ElementAdapter>>>? GetMenuActions { get; set; }

        public ConfigurationListView_ElementAdapter(string path, Configuration configuration, ConfigurationType type)
        {
            // A null, empty or whitespace path all throw here.
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            Path = path;
            Type = type;
            Configuration = configuration;

            string[] splitedPath = path.Split('/');
            string pathWithoutLastFolder = path.Split(new[] { $"/{splitedPath.Last()}" }, StringSplitOptions.None)[0];

            ParentPath = pathWithoutLastFolder.Contains("/configurations") ? pathWithoutLastFolder : $"{pathWithoutLastFolder}/configurations";

            // Only one of fileName and folderName is ever set, and Name reads the one that matches
            // IsFolder.
            if (Configuration == null)
            {
                folderName = new OrdinableString(splitedPath.Last());
            }
            else
            {
                fileName = new OrdinableString(Configuration.Name);
            }
        }
    }
}
