using ObvaVex.Components.Services;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ObvaVex.Targeting.Services
{
    /// <summary>
    /// The collection of the <see cref="RuntimeTarget"/>s, kept in the file given to <see cref="Initialize"/>
    /// (the default targets come from <see cref="TargetingConstants.DefaultTargetsFileName"/> beside it).
    /// </summary>
    public class TargetsManager : ITargetsManager
    {
        #region Internal Constants

        /// <summary>
        /// Xml root element of the targets file.
        /// </summary>
        private const string XmlTag_Targets = "Targets";
        #endregion

        #region Private Members

        private readonly object syncRoot = new object();

        /// <summary>
        /// The targets, the active one first.
        /// </summary>
        private readonly List<Target> targets = new List<Target>();

        /// <summary>
        /// The targets by name.
        /// </summary>
        private readonly Dictionary<string, Target> index = new Dictionary<string, Target>(StringComparer.OrdinalIgnoreCase);

        private Target activeTarget;

        /// <summary>
        /// The file the targets are saved to; null before <see cref="Initialize"/>.
        /// </summary>
        private string filePath;

        /// <summary>
        /// Set while the targets are loaded, so that their changes are not saved.
        /// </summary>
        private bool loading;
        #endregion

        #region Public Properties

        /// <summary>
        /// The <see cref="Target"/> that is currently active.
        /// </summary>
        public Target ActiveTarget
        {
            get
            {
                lock (syncRoot)
                    return activeTarget;
            }
        }

        /// <summary>
        /// A snapshot of the <see cref="Target"/>s of this manager, the active one first.
        /// </summary>
        public IEnumerable<Target> Targets
        {
            get
            {
                lock (syncRoot)
                    return targets.ToArray();
            }
        }

        #endregion

        #region ITargetsManager

        /// <summary>
        /// Adds a <see cref="Target"/> and sorts the collection.
        /// </summary>
        /// <param name="target">The <see cref="Target"/> being added.</param>
        /// <param name="active">If <c>true</c>, this <see cref="Target"/> will be set as active.</param>
        /// <returns>Returns <c>true</c> if the <see cref="Target"/> could be added.</returns>
        public bool AddTarget(Target target, bool active)
        {
            lock (syncRoot)
            {
                if (!Attach(target))
                    return false;

                if (active)
                    Activate(target);
                Sort();
                Save();
                return true;
            }
        }

        /// <summary>
        /// Removes all <see cref="Target"/>s, disconnecting them.
        /// </summary>
        public void ClearTargets()
        {
            lock (syncRoot)
            {
                foreach (Target target in targets.ToArray())
                    Detach(target);
                Save();
            }
        }

        /// <summary>
        /// Saves the targets, then releases them and the collection.
        /// </summary>
        public void Deinitialize()
        {
            lock (syncRoot)
            {
                Save();
                foreach (Target target in targets.ToArray())
                {
                    Detach(target);
                    target.Dispose();
                }
                filePath = null;
            }
        }

        /// <summary>
        /// Creates a new <see cref="RuntimeTarget"/> and adds it.
        /// </summary>
        /// <param name="name">The name of the new <see cref="Target"/>.</param>
        /// <returns>Returns the new <see cref="Target"/>.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="name"/> is <c>null</c> or empty.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="name"/> is already taken.</exception>
        public Target CreateTarget(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name), TargetingStrings.EmptyTargetNameNotAllowed);

            lock (syncRoot)
            {
                if (index.ContainsKey(name))
                    throw new ArgumentException(TargetingStrings.TargetAlreadyExists, nameof(name));

                Target target = new RuntimeTarget(name);
                AddTarget(target, false);
                return target;
            }
        }

        /// <summary>
        /// Creates a new <see cref="RuntimeTarget"/> with a free name and adds it.
        /// </summary>
        /// <returns>Returns the new <see cref="Target"/>.</returns>
        public Target CreateTarget()
        {
            lock (syncRoot)
            {
                string baseName = string.IsNullOrEmpty(TargetingStrings.NewTarget) ? "New Target" : TargetingStrings.NewTarget;
                string name = baseName;
                for (int i = 2; index.ContainsKey(name); i++)
                    name = $"{baseName} {i}";

                return CreateTarget(name);
            }
        }

        /// <summary>
        /// Gets a <see cref="Target"/> by name (case-insensitive).
        /// </summary>
        /// <param name="name">The name of the <see cref="Target"/>.</param>
        /// <returns>Returns the <see cref="Target"/> with the specified name, or <c>null</c> if it could not be found.</returns>
        public Target GetTarget(string name)
        {
            if (name == null)
                return null;

            lock (syncRoot)
                return index.TryGetValue(name, out Target target) ? target : null;
        }

        /// <summary>
        /// Gets a <see cref="Target"/>, creating it when missing.
        /// </summary>
        /// <param name="name">The name of the <see cref="Target"/>.</param>
        /// <param name="active">If <c>true</c>, the <see cref="Target"/> is set as the active target.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="name"/> is <c>null</c> or empty.</exception>
        /// <returns>Returns the <see cref="Target"/> with the specified name, or a new one if it could not be found.</returns>
        public Target GetOrAddTarget(string name, bool active = false)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name), TargetingStrings.EmptyTargetNameNotAllowed);

            lock (syncRoot)
            {
                Target target = GetTarget(name) ?? CreateTarget(name);
                if (active)
                    SetActiveTarget(target);
                return target;
            }
        }

        /// <summary>
        /// Loads the targets: first the default targets (<see cref="TargetingConstants.DefaultTargetsFileName"/> in
        /// the folder of <paramref name="filePath"/>), then the user targets of <paramref name="filePath"/>, whose
        /// settings override those of a default target of the same name. Later changes are saved to
        /// <paramref name="filePath"/>.
        /// </summary>
        /// <param name="filePath">The path for the file that contains the target configurations.</param>
        public void Initialize(string filePath)
        {
            lock (syncRoot)
            {
                foreach (Target target in targets.ToArray())
                    Detach(target);

                this.filePath = filePath;
                loading = true;
                try
                {
                    string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
                    Load(Path.Combine(folder, TargetingConstants.DefaultTargetsFileName), true);
                    Load(filePath, false);
                }
                finally
                {
                    loading = false;
                }

                Sort();
            }
        }

        /// <summary>
        /// Inserts a <see cref="Target"/> at the end, without sorting.
        /// </summary>
        /// <param name="target">The <see cref="Target"/> being inserted.</param>
        /// <returns>Returns <c>true</c> if the <see cref="Target"/> was inserted, or <c>false</c> otherwise (for example, if the <see cref="Target.Name"/> is already taken).</returns>
        public bool InsertTarget(Target target)
        {
            lock (syncRoot)
            {
                if (!Attach(target))
                    return false;

                Save();
                return true;
            }
        }

        /// <summary>
        /// Removes a <see cref="Target"/>, disconnecting it; removing the active target leaves none active.
        /// </summary>
        /// <param name="target">The <see cref="Target"/> being removed.</param>
        /// <returns>Returns <c>true</c> if the <see cref="Target"/> was removed, or <c>false</c> otherwise.</returns>
        public bool RemoveTarget(Target target)
        {
            lock (syncRoot)
            {
                if (target == null || !targets.Contains(target))
                    return false;

                Detach(target);
                Save();
                return true;
            }
        }

        /// <summary>
        /// Updates the lookup index after the name of a <see cref="Target"/> was changed; a name taken by another
        /// target is reverted.
        /// </summary>
        /// <param name="target">The <see cref="Target"/>.</param>
        /// <returns>Returns <c>true</c> if the name of this <see cref="Target"/> was changed, or <c>false</c> otherwise.</returns>
        public bool RenameTarget(Target target)
        {
            lock (syncRoot)
            {
                if (target == null || !targets.Contains(target))
                    return false;

                string oldName = index.FirstOrDefault(item => item.Value == target).Key;
                if (oldName == target.Name)
                    return false;

                if (string.IsNullOrWhiteSpace(target.Name) || (index.TryGetValue(target.Name, out Target other) && other != target))
                {
                    target.Name = oldName;
                    return false;
                }

                if (oldName != null)
                    index.Remove(oldName);
                index[target.Name] = target;
                Sort();
                Save();
                return true;
            }
        }

        /// <summary>
        /// Renames a target, and updates the lookup index.
        /// </summary>
        /// <param name="target">The <see cref="Target"/> being renamed.</param>
        /// <param name="name">The new name for the <see cref="Target"/>.</param>
        /// <returns>Returns <c>true</c> if the name of this <see cref="Target"/> was changed, or <c>false</c> otherwise (empty or taken name).</returns>
        public bool RenameTarget(Target target, string name)
        {
            lock (syncRoot)
            {
                if (target == null || !targets.Contains(target) || string.IsNullOrWhiteSpace(name) || name == target.Name)
                    return false;

                if (index.TryGetValue(name, out Target other) && other != target)
                    return false;

                target.Name = name;
                return RenameTarget(target);
            }
        }

        /// <summary>
        /// Sets the <see cref="ActiveTarget"/>, and moves it to the top of the collection of <see cref="Target"/>s.
        /// </summary>
        /// <param name="value">The new active <see cref="Target"/>; <c>null</c> leaves none active.</param>
        public void SetActiveTarget(Target value)
        {
            lock (syncRoot)
            {
                if (value != null && !targets.Contains(value))
                    return;

                Activate(value);
                Sort();
                Save();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds <paramref name="target"/> at the end of the collection, when its name is free.
        /// </summary>
        private bool Attach(Target target)
        {
            if (target == null || string.IsNullOrWhiteSpace(target.Name) || index.ContainsKey(target.Name) || targets.Contains(target))
                return false;

            targets.Add(target);
            index[target.Name] = target;
            target.Modified += Target_Modified;
            if (target.Active)
                Activate(target);
            return true;
        }

        /// <summary>
        /// Removes <paramref name="target"/> from the collection, disconnecting it.
        /// </summary>
        private void Detach(Target target)
        {
            target.Modified -= Target_Modified;
            targets.Remove(target);
            string key = index.FirstOrDefault(item => item.Value == target).Key;
            if (key != null)
                index.Remove(key);

            if (activeTarget == target)
            {
                activeTarget = null;
                target.Active = false;
            }

            if (target.OnLine)
                target.Disconnect();
        }

        /// <summary>
        /// Makes <paramref name="target"/> the only active target.
        /// </summary>
        private void Activate(Target target)
        {
            foreach (Target item in targets)
                if (item != target && item.Active)
                    item.Active = false;

            if (target != null)
                target.Active = true;
            activeTarget = target;
        }

        /// <summary>
        /// Sorts the targets by name, the active one first.
        /// </summary>
        private void Sort()
        {
            Target[] sorted = targets
                .OrderBy(item => item == activeTarget ? 0 : 1)
                .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                .ToArray();
            targets.Clear();
            targets.AddRange(sorted);
        }

        /// <summary>
        /// Loads the targets of a file (one element per target, as <see cref="Target.SaveToXml"/> writes it).
        /// </summary>
        /// <param name="path">The file; nothing happens when it does not exist or cannot be read.</param>
        /// <param name="isDefault">If set to <c>true</c> the targets created are default targets.</param>
        private void Load(string path, bool isDefault)
        {
            if (!File.Exists(path))
                return;

            XDocument document;
            try
            {
                document = XDocument.Load(path);
            }
            catch (Exception e)
            {
                LoggerService.Error($"{path}: {e.Message}", e);
                return;
            }

            foreach (XElement element in document.Root?.Elements() ?? Enumerable.Empty<XElement>())
            {
                string name = element.Element(Target.XmlTag_Name)?.Value;
                if (string.IsNullOrWhiteSpace(name))
                    continue;

                Target target = GetTarget(name);
                bool added = target == null;
                if (added)
                    target = new RuntimeTarget(name, isDefault);

                target.LoadFromXml(element);

                if (added)
                    Attach(target);

                if (bool.TryParse(element.Element(Target.XmlTag_Active)?.Value, out bool active) && active)
                    Activate(target);
            }
        }

        /// <summary>
        /// Saves every target to the file given to <see cref="Initialize"/>.
        /// </summary>
        private void Save()
        {
            if (loading || string.IsNullOrEmpty(filePath))
                return;

            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
                Directory.CreateDirectory(folder);
                new XDocument(new XElement(XmlTag_Targets, targets.Select(item => item.SaveToXml()))).Save(filePath);
            }
            catch (Exception e)
            {
                LoggerService.Error($"{filePath}: {e.Message}", e);
            }
        }

        /// <summary>
        /// Saves the targets when the settings of one change.
        /// </summary>
        private void Target_Modified(object sender, EventArgs e)
        {
            lock (syncRoot)
                Save();
        }

        #endregion
    }
}
