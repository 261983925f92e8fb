using System;
using System.Linq;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Targeting.Services
{
    /// <summary>
    /// Public methods and properties for all <see cref="Target"/>s manager.
    /// </summary>
    public interface ITargetsManager
    {
        /// <summary>
        /// The <see cref="Target"/> that is currently active.
        /// </summary>
        Target ActiveTarget { get; }

        /// <summary>
        /// A readonly collection containing all <see cref="Target"/>s that were added to this manager.
        /// </summary>
        System.Collections.Generic.IEnumerable<Target> Targets { get; }

        /// <summary>
        /// Adds a <see cref="Target"/> to this manager.
        /// </summary>
        /// <param name="target">The <see cref="Target"/> being added.</param>
        /// <param name="active">If <c>true</c>, this <see cref="Target"/> will be set as active.</param>
        /// <returns>Returns <c>true</c> if the <see cref="Target"/> could be added.</returns>
        bool AddTarget(Target target, bool active);

        /// <summary>
        /// Removes all <see cref="Target"/>s from this manager.
        /// </summary>
        void ClearTargets();

        /// <summary>
        /// Frees all events and collections to prevent memory leaks.
        /// </summary>
        void Deinitialize();

        /// <summary>
        /// Creates a new <see cref="Target"/> in this manager.
        /// </summary>
        /// <param name="name">The name of the new <see cref="Target"/>.</param>
        /// <returns>Returns the new <see cref="Target"/>.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="name"/> is <c>null</c> or empty.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="name"/> is already taken.</exception>
        Target CreateTarget(string name);

        /// <summary>
        /// Creates a new <see cref="Target"/> in this manager.
        /// </summary>
        /// <returns>Returns the new <see cref="Target"/>.</returns>
        Target CreateTarget();

        /// <summary>
        /// Gets a <see cref="Target"/>.
        /// </summary>
        /// <param name="name">The name of the <see cref="Target"/>.</param>
        /// <returns>Returns the <see cref="Target"/> with the specified name, or <c>null</c> if it could not be found.</returns>
        Target GetTarget(string name);

        /// <summary>
        /// Gets or adds a <see cref="Target"/>.
        /// </summary>
        /// <param name="name">The name of the <see cref="Target"/>.</param>
        /// <param name="active">If <c>true</c>, the <see cref="Target"/> with the specified name will be set as the active target (if it exists/was added).</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="name"/> is <c>null</c> or empty.</exception>
        /// <returns>Returns the <see cref="Target"/> with the specified name, or a new one if it could not be found.</returns>
        Target GetOrAddTarget(string name, bool active = false);

        /// <summary>
        /// Initializes the targets.
        /// </summary>
        /// <param name="filePath">The path for the file that contains the target configurations.</param>
        void Initialize(string filePath);

        /// <summary>
        /// Inserts a <see cref="Target"/> in this manager. (Like <see cref="AddTarget(Target, bool)"/>, but without updating the sort order of the <see cref="Target"/>s in the manager).
        /// </summary>
        /// <param name="target">The <see cref="Target"/> being inserted.</param>
        /// <returns>Returns <c>true</c> if the <see cref="Target"/> was inserted, or <c>false</c> otherwise (for example, if the <see cref="Target.Name"/> is already taken).</returns>
        bool InsertTarget(Target target);

        /// <summary>
        /// Removes a <see cref="Target"/> from this manager.
        /// </summary>
        /// <param name="target">The <see cref="Target"/> being removed.</param>
        /// <returns>Returns <c>true</c> if the <see cref="Target"/> was removed, or <c>false</c> otherwise.</returns>
        bool RemoveTarget(Target target);

        /// <summary>
        /// Indicates that the name of a <see cref="Target"/> has been changed in the GUI and that the internal lookup index must be updated.
        /// </summary>
        /// <param name="target">The <see cref="Target"/>.</param>
        /// <returns>Returns <c>true</c> if the name of this <see cref="Target"/> was changed, or <c>false</c> otherwise.</returns>
        bool RenameTarget(Target target);

        /// <summary>
        /// Renames a target, and updates the lookup index.
        /// </summary>
        /// <param name="target">The <see cref="Target"/> being renamed.</param>
        /// <param name="name">The new name for the <see cref="Target"/>.</param>
        /// <returns>Returns <c>true</c> if the name of this <see cref="Target"/> was changed, or <c>false</c> otherwise.</returns>
        bool RenameTarget(Target target, string name);

        /// <summary>
        /// Sets the <see cref="ActiveTarget"/>, and moves it to the top of the collection of <see cref="Target"/>s.
        /// </summary>
        /// <param name="value">The new active <see cref="Target"/>.</param>
        void SetActiveTarget(Target value);
    }
}
