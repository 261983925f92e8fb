// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Pribero.Compiler.DataModel;

namespace Pribero.Compiler.Helpers
{
    /// <summary>
    /// Reads wizard files (<see cref="Wizard"/>).
    /// </summary>
    public static class WizardHelper
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Wizard));

        /// <summary>
        /// Loads the wizard file at <paramref name="path"/> and checks it: a Global element, at least one page,
        /// page IDs present and unique, the starting page and every Tab action naming a page, Compare pages with a
        /// Path, Param elements with a Parameter, actions with the parameter or value they need.
        /// </summary>
        /// <returns>(null, the wizard) when the file is valid; otherwise (what is wrong, one line per problem, null).</returns>
        public static (string error, Wizard wizard) LoadAndValidate(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return ($"Wizard file not found: {path}", null);

            Wizard wizard;
            try
            {
                using (var reader = XmlReader.Create(path))
                    wizard = (Wizard)Serializer.Deserialize(reader);
            }
            catch (InvalidOperationException ex)
            {
                return ($"Invalid wizard file {path}: {ex.Message} {ex.InnerException?.Message}".TrimEnd(), null);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                return ($"Unable to read the wizard file {path}: {ex.Message}", null);
            }

            var errors = Validate(wizard);
            if (errors.Count > 0)
                return (string.Join(Environment.NewLine, errors), null);

            return (null, wizard);
        }

        private static List<string> Validate(Wizard wizard)
        {
            var errors = new List<string>();
            if (wizard.Global is null)
                errors.Add("The wizard has no Global element.");

            var pages = wizard.Pages ?? new WizardPage[0];
            if (pages.Length == 0)
                errors.Add("The wizard has no pages.");

            var ids = new HashSet<string>();
            for (int i = 0; i < pages.Length; i++)
            {
                var page = pages[i];
                if (string.IsNullOrWhiteSpace(page.ID))
                    errors.Add($"Page {i + 1} has no ID.");
                else if (!ids.Add(page.ID))
                    errors.Add($"Page ID '{page.ID}' is used more than once.");

                if (page.Type == PageType.Compare && string.IsNullOrWhiteSpace(page.Path))
                    errors.Add($"Compare page '{page.ID}' has no Path.");
            }

            if (!string.IsNullOrWhiteSpace(wizard.Global?.StartingPage) && !ids.Contains(wizard.Global.StartingPage))
                errors.Add($"The starting page '{wizard.Global.StartingPage}' does not exist.");

            foreach (var page in pages)
            {
                var elements = (page.Elements ?? new WizardElement[0]).Concat(page.Buttons ?? new WizardButton[0]);
                foreach (var element in elements)
                {
                    if (element is WizardPageParam param && string.IsNullOrWhiteSpace(param.Parameter))
                        errors.Add($"A Param element of page '{page.ID}' has no Parameter.");

                    foreach (var action in element.Actions ?? new WizardAction[0])
                    {
                        var problem = Check(action, ids);
                        if (problem != null)
                            errors.Add($"Page '{page.ID}': {action.Type} action {problem}.");
                    }
                }
            }

            return errors;
        }

        private static string Check(WizardAction action, HashSet<string> pageIds)
        {
            switch (action.Type)
            {
                case ActionType.Parameter:
                    return string.IsNullOrWhiteSpace(action.Param) ? "has no Param" : null;
                case ActionType.Load:
                case ActionType.Compare:
                case ActionType.Download:
                case ActionType.Link:
                    return string.IsNullOrWhiteSpace(action.Value) ? "has no Value" : null;
                case ActionType.Tab:
                    return pageIds.Contains(action.Value ?? string.Empty) ? null : $"names the page '{action.Value}', which does not exist";
                default:
                    return null;
            }
        }
    }
}
