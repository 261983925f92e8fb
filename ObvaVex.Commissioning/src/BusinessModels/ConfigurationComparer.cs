using System.Collections.Generic;
using System.Linq;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Compares the values of two configurations parameter by parameter
    /// </summary>
    public class ConfigurationComparer
    {
        /// <summary>
        /// The result of the last comparison, one item per parameter present in either configuration, with the first
        /// configuration (A) as master: in the order of the workspace parameters, then the parameters the workspace lacks
        /// </summary>
        public ComparedParameter[] ResultMasterA { get; private set; } = new ComparedParameter[0];

        /// <summary>
        /// Compares <paramref name="configurationA"/> with <paramref name="configurationB"/>
        /// </summary>
        /// <param name="configurationA">First configuration (A)</param>
        /// <param name="configurationB">Second configuration (B)</param>
        /// <param name="readOnlyA">True if the values of A may not be edited</param>
        /// <param name="readOnlyB">True if the values of B may not be edited</param>
        /// <param name="workspace">Parameters of the workspace, which give the order (may be null)</param>
        /// <param name="excludeAttributes">Parameters with any of these attributes are left out</param>
        /// <returns>False if a configuration is missing; the result is then empty</returns>
        public bool Compare(Configuration configurationA, Configuration configurationB, bool readOnlyA, bool readOnlyB, IParametersManager workspace, ParameterAttributes[] excludeAttributes)
        {
            ResultMasterA = new ComparedParameter[0];
            if (configurationA is null || configurationB is null)
                return false;

            excludeAttributes ??= new ParameterAttributes[0];
            var names = new List<string>();
            var seen = new HashSet<string>();
            IEnumerable<string> workspaceNames = workspace?.Parameters.Where(p => !excludeAttributes.Any(p.HasAttribute)).Select(p => p.Name) ?? Enumerable.Empty<string>();
            IEnumerable<string> excludedNames = workspace?.Parameters.Where(p => excludeAttributes.Any(p.HasAttribute)).Select(p => p.Name) ?? Enumerable.Empty<string>();
            seen.UnionWith(excludedNames);

            foreach (string name in workspaceNames.Concat(configurationA.Parameters.Select(p => p.Name)).Concat(configurationB.Parameters.Select(p => p.Name)))
                if (name != null && seen.Add(name))
                    names.Add(name);

            var result = new List<ComparedParameter>();
            foreach (string name in names)
            {
                ConfigurationParameter parameterA = configurationA.GetParameter(name);
                ConfigurationParameter parameterB = configurationB.GetParameter(name);
                if (parameterA is null && parameterB is null)
                    continue;
                if (excludeAttributes.Any(attribute => (parameterA ?? parameterB).HasAttribute(attribute)))
                    continue;

                result.Add(new ComparedParameter(parameterA, parameterB, readOnlyA, readOnlyB));
            }

            ResultMasterA = result.ToArray();
            return true;
        }
    }
}
