using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.Views
{
    /// <summary>
    /// The credits view: the name and version of each assembly the application is made of.
    /// </summary>
    public class CreditsViewModel : BaseNavigableViewModel
    {
        /// <summary>
        /// One line per loaded assembly, "name version", sorted by name.
        /// </summary>
        public IList<string> Credits { get; } = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => !assembly.IsDynamic)
            .Select(assembly => assembly.GetName())
            .OrderBy(name => name.Name, StringComparer.OrdinalIgnoreCase)
            .Select(name => $"{name.Name} {name.Version}")
            .ToList();
    }
}
