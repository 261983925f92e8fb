/*
 * Builds a profile from a ProfileData model and writes it back with Save. Each listed parameter is
 * wrapped in a ProfileParameter and registered through the inherited AddParameter. When a
 * workspace is passed, parameters, the password and visibility parameters are looked up by name in
 * it, so the profile shares the workspace's Parameter objects instead of copies. Setters go
 * through SetPropertyModified, and the output of Save follows the inherited Parameters ordering by
 * OrdinableName.
 */
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using System.Collections.Generic;
using System.Globalization;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Profile business model
    /// </summary>
    public class Profile : ParametersManager<ProfileParameter>
    {
        private string name;
        private string cloningPassword;
        private Parameter password;
        private ProfileType type;

        /// <summary>
        /// Profile name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetPropertyModified(ref name, value); }
        }

        /// <summary>
        /// Name localized in the current culture
        /// </summary>
        public string LocalizedName
        {
            // The lookup key is the lowercased two-letter language of
            // CultureInfo.DefaultThreadCurrentUICulture, so "de-DE" gives "de". If LocalizedNames
            // is null or has no entry for that key, the plain Name is returned.
            get { return LocalizedNames?.ContainsKey(CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant()) != true ? Name :
                    LocalizedNames[CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant()]; }
        }
        private Dictionary<string, string> LocalizedNames { get; set; }

        /// <summary>
        /// Cloning password
        /// </summary>
        public string CloningPassword
        {
            get { return cloningPassword; }
            set { SetPropertyModified(ref cloningPassword, value); }
        }

        /// <summary>
        /// Password parameter
        /// </summary>
        public Parameter Password
        {
            get { return password; }
            set { SetPropertyModified(ref password, value); }
        }

        /// <summary>
        /// Profile type
        /// </summary>
        public ProfileType Type
        {
            get { return type; }
            set { SetPropertyModified(ref type, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="profileData">Profile data model</param>
        public Profile(ProfileData profileData, Workspace workspace = null)
        {
            Name = profileData.Name;
            Type = profileData.Type;
            // Without a workspace there is nothing to resolve the password name against, so
            // Password stays null.
            Password = workspace?.GetParameter(profileData.Password);
            CloningPassword = profileData.CloningPassword;

            LocalizedNames = profileData.LocalizedNames;

            foreach (ParameterData item in profileData.Parameters)
            {
                // A workspace parameter with the same name is reused so values are shared with the
                // workspace. Otherwise, or with no workspace, a standalone Parameter is built from
                // the item.
                Parameter basicParameter = workspace?.GetParameter(item.Name);
                if (basicParameter == null)
                    basicParameter = new Parameter(item);
                ProfileParameter parameter = new ProfileParameter(basicParameter)
                {
                    ReadOnly = item.ReadOnly,
                    VisibilityParameter = workspace?.GetParameter(item.Visibility)
                };

                // Attributes are only copied when the data holds a non-empty array, so an empty or
                // missing array leaves the ProfileParameter's own values untouched.
                if (item.Attributes != null && item.Attributes.Length != 0)
                    parameter.Attributes = item.Attributes;
                if (item.LegacyAttributes != null && item.LegacyAttributes.Length != 0)
                    parameter.LegacyAttributes = item.LegacyAttributes;
                // Tags are joined with commas into the wrapped parameter's data, which may belong
                // to the workspace. Save splits the same string on commas to rebuild the array.
                if (item.Tags != null && item.Tags.Length != 0)
                    basicParameter.Data.TagsString = string.Join($"{','}", item.Tags);
                // AddParameter keys by name ignoring case, so a later item with an already used
                // name is dropped.
                AddParameter(parameter);
            }
        }

        /// <summary>
        /// Save the profile model
        /// </summary>
        /// <returns>Profile data model</returns>
        public ProfileData Save()
        {
            List<ParameterData> parameters = new List<ParameterData>();
            foreach (ProfileParameter item in Parameters)
                parameters.Add(new ParameterData()
                {
                    Name = item.Name,
                    ReadOnly = item.ReadOnly,
                    ReadOnlySpecified = item.ReadOnly != item.Data.ReadOnly,
                    Visibility = item.Visibility,
                    Attributes = item.Attributes,
                    LegacyAttributes = item.LegacyAttributes,
                    Tags = string.IsNullOrEmpty(item.Data.TagsString) ? null : item.Data.TagsString.Split(','),
                });
            return new ProfileData()
            {
                Name = Name,
                Type = Type,
                Password = Password?.Name,
                CloningPassword = CloningPassword,
                LocalizedNames = LocalizedNames,
                Parameters = parameters.ToArray()
            };
        }
    }
}
