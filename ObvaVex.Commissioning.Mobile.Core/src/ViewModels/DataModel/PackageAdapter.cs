/*
 * Display adapters for installed packages. PackageAdapter loads its ProductManifest lazily through
 * PathProvider, trying ManifestFilePath first and PackageInfoFilePath second.
 * ManifestPackageAdapter groups several PackageAdapter items; it reads its manifest from the first
 * item's paths, takes its update state from all the items, and falls back to the first item's
 * machine code and version for its subtitle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.ViewModels;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public class PackageAdapter : BaseViewModel
    {
        ProductManifest manifest;

        /// <summary>
        /// A loaded manifest is cached. If both loads return null, the field stays null and the
        /// next read tries again.
        /// </summary>
        protected ProductManifest Manifest => manifest ??= ProductManifest.Load(PathProvider?.ManifestFilePath) ?? ProductManifest.Load(PathProvider?.PackageInfoFilePath);

        public bool IsConnected { get; set; } = false;
        public string OemID { get; set; }
        public string ProjectGuid { get; set; }
        public string Version { get; set; }
        public string MachineCode { get; set; }
        public string Revision => Manifest?.PackageRevision;
        public bool UpdateAvailable { get; set; } = false;
        public string Title => Manifest?.PackageMeaningufulName ?? "-----";
        /// <summary>
        /// For example, machine code "M1" and version "2.0" give "M1 (2.0)". Without a manifest the
        /// result is " (2.0)", because null concatenates as empty.
        /// </summary>
        public string SubTitle => Manifest?.MachineCode + " (" + Version + ")";
        /// <summary>
        /// A revision of "5" is shown as "r.5"; a blank revision shows nothing.
        /// </summary>
        public string RevisionMessage => string.IsNullOrWhiteSpace(Revision) ? string.Empty : $"r.{Revision}";
        public Func<PackageAdapter, Dictionary<string, Action<PackageAdapter>>>? GetMenuActions { get; set; }

        public WorkspacePathsProvider PathProvider { get; set; }
    }

    public class ManifestPackageAdapter
    {
        ProductManifest manifest;

        /// <summary>
        /// With an empty list the manifest is null, and the load is retried on each read.
        /// </summary>
        protected ProductManifest Manifest => manifest ??= PackageAdapterList?.Count > 0 ? (ProductManifest.Load(PackageAdapterList?[0].PathProvider.ManifestFilePath)
            ?? ProductManifest.Load(PackageAdapterList?[0].PathProvider.PackageInfoFilePath)) : null;

        public bool IsConnected { get; set; } = false;
        /// <summary>
        /// True if at least one package reports an update; an empty list gives false.
        /// </summary>
        public bool IsUpdateAvailable => PackageAdapterList.Any(package => package.UpdateAvailable);
        public string OemID { get; set; }
        public string ProjectGuid { get; set; }
        public string Version { get; set; }
        public string MachineCode { get; set; }

        /// <summary>
        /// Reports no revision whenever the first package's lock file exists.
        /// </summary>
        public string Revision => File.Exists(PackageAdapterList?.FirstOrDefault()?.PathProvider.PackageLockFilePath) ? null : Manifest?.PackageRevision;
        public string Title => Manifest?.PackageMeaningufulName ?? "-----";
        public string SubTitle => (Manifest?.MachineCode ?? PackageAdapterList.FirstOrDefault()?.MachineCode) + " (" + (Version ?? PackageAdapterList.FirstOrDefault()?.Version) + ")";
        public string RevisionMessage => string.IsNullOrWhiteSpace(Revision) ? string.Empty : $"r.{Revision ?? PackageAdapterList.FirstOrDefault().Revision}";
        /// <summary>
        /// Shows the error icon when there is no revision and no update, the success icon when
        /// there is a revision and no update, and the update icon whenever an update is available.
        /// </summary>
        public string Icon => Revision == null && !IsUpdateAvailable ? "ic_state_error.png" : (!IsUpdateAvailable ? "ic_state_success.png" : "ic_state_update.png");
        public List<PackageAdapter> PackageAdapterList { get; set; } = new List<PackageAdapter>();
        public Func<ManifestPackageAdapter, Dictionary<string, Action<ManifestPackageAdapter>>>? GetMenuActions { get; set; }
    }
}
