using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Resources;

namespace ObvaVex.Commissioning
{
    /// <summary>
    /// Workspace: the parameters of the application of a device
    /// </summary>
    public class Workspace : ParametersManager<Parameter>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Workspace() { }

        /// <summary>
        /// Workspace name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Replaces the parameters with those of <paramref name="workspaceData"/>
        /// </summary>
        /// <param name="workspaceData">Data of the application</param>
        /// <returns><see cref="Errs.Ok"/>, or <see cref="Errs.InvalidData"/> when there is no data</returns>
        public Errs Load(WorkspaceData workspaceData)
        {
            if (workspaceData?.Parameters == null)
                return Errs.InvalidData;

            ClearParameters();
            Name = workspaceData.Name;
            foreach (ParameterData data in workspaceData.Parameters)
                AddParameter(new Parameter(data));
            return Errs.Ok;
        }

        /// <summary>
        /// Adds a parameter and links the limits given by other parameters, in both directions
        /// </summary>
        /// <param name="parameter">New parameter</param>
        /// <returns>True if it was added (no parameter had its name)</returns>
        public override bool AddParameter(Parameter parameter)
        {
            if (!base.AddParameter(parameter))
                return false;

            parameter.LinkLimits(GetParameter);
            foreach (Parameter item in Parameters)
                if (item.Min?.Parameter is null && item.Min?.Name == parameter.Name || item.Max?.Parameter is null && item.Max?.Name == parameter.Name)
                    item.LinkLimits(GetParameter);
            return true;
        }
    }
}
