using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.Views
{
    /// <summary>
    /// The settings dialog of a workspace: the system of units its values are shown in.
    /// </summary>
    public class SettingsViewModel : BaseDialogViewModel
    {
        private string unitSystem;

        /// <summary>
        /// Raised when the system of units changed.
        /// </summary>
        public event EventHandler OnUomChanged;

        /// <summary>
        /// Creates the dialog for <paramref name="workspace"/>.
        /// </summary>
        public SettingsViewModel(Workspace workspace)
        {
            Workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
            unitSystem = UnitSystems.First();
        }

        /// <summary>
        /// The workspace the settings apply to.
        /// </summary>
        public Workspace Workspace { get; }

        /// <summary>
        /// True if some parameter of the workspace has a unit of measure, so the system of units matters.
        /// </summary>
        public bool HasUnitsOfMeasure => Workspace.Parameters.Any(parameter => parameter.UoM != null);

        /// <summary>
        /// The systems of units to choose from: none (the device's own units), SI, imperial.
        /// </summary>
        public IEnumerable<string> UnitSystems => new[] { CommissioningStrings.UOM_NO, CommissioningStrings.UOM_SI, CommissioningStrings.UOM_Imperial };

        /// <summary>
        /// The chosen system of units; changing it refreshes the shown values of the workspace and raises <see cref="OnUomChanged"/>.
        /// </summary>
        public string UnitSystem
        {
            get => unitSystem;
            set
            {
                if (SetProperty(ref unitSystem, value))
                {
                    Workspace.OnConversionZoneChanged();
                    OnUomChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
