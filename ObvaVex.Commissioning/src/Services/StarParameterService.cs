/*
 * Keeps a cached list of favourite parameter names and mirrors it to the settings store under a
 * single key. The list is read on first access to StarredParameters and then kept for the life of
 * the process. Every add, remove or clear changes that list in place and then rewrites the whole
 * stored value. Each name is stored as UTF-8 Base64, and the names are joined by "|".
 */
using ObvaVex.Components.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaVex.Commissioning.Services
{
    public static class StarParameterService
    {
        private const string SEPARATOR = "|";
        private static IRegistryService _registryService;
        private static IRegistryService RegistryService =>
            _registryService ?? (_registryService = IoC.Instance.Resolve<IRegistryService>());
        private static List<String> _starredParameters;
        public static List<String> StarredParameters =>
            _starredParameters ?? (_starredParameters = GetStarredParameters());

        private static List<string> GetStarredParameters()
        {
            RegistryService.TryGetValue("StarredParameters", out String value, String.Empty);
            // Empty segments are dropped, so an empty stored value gives an empty list. Base64
            // text never contains "|", so a name such as "A|B" is stored as "QXxC" and splits back
            // intact.
            return value.Split(new string[] { SEPARATOR }, StringSplitOptions.RemoveEmptyEntries).Select(p => Base64Decode(p)).ToList();
        }

        private static void Save()
        {
            String value = String.Join(SEPARATOR, StarredParameters.Select(p => Base64Encode(p)).ToList());
            RegistryService.TrySetValue("StarredParameters", value);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string Base64Encode(string decodedData)
        {
            var decodedBytes = System.Text.Encoding.UTF8.GetBytes(decodedData);
            return System.Convert.ToBase64String(decodedBytes);
        }

        public static Boolean IsParameterStarred(String name)
        {
            return StarredParameters.Contains(name);
        }

        public static void AddStarredParameters(params string[] names)
        {
            foreach (string name in names)
            {
                // Because the check runs against the growing list, repeats within names itself are
                // also skipped.
                if (!StarredParameters.Contains(name))
                    StarredParameters.Add(name);
            }
            Save();
        }

        public static void RemoveStarredParameters(params string[] names)
        {
            // Removes every matching entry. Names not in the list are ignored, but Save still
            // runs.
            StarredParameters.RemoveAll(n => names.Contains(n));
            Save();
        }

        public static void ClearStarredParameters()
        {
            StarredParameters.Clear();
            Save();
        }
    }
}
