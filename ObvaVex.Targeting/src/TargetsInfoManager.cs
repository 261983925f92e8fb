namespace ObvaVex.Targeting
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ObvaVex.Utils;

    public class TargetsInfoManager
    {
        #region Constants

        /// <summary>Target definition file extension.</summary>
        public const string tDefFileExt = ".tdef";
        /// <summary>Projects definition file extension.</summary>
        public const string pDefFileExt = ".pdef";

        #endregion

        #region Attributes

        private readonly List<TargetInfo> targetsInfo = new List<TargetInfo>();
        private readonly List<string> tdefNames = new List<string>();

        #endregion

        #region Methods

        /// <summary>Gets the targets information.</summary>
        public List<TargetInfo> GetTargetsInfo()
        {
            return targetsInfo;
        }

        /// <summary>Gets a specific target information.</summary>
        public TargetInfo GetTargetInfo(string fileName)
        {
            foreach (TargetInfo item in targetsInfo)
                if (string.Compare(fileName, item.FileName, true) == 0)
                    return item;

            return null;
        }

        /// <summary>Gets a specific target information.</summary>
        public TargetInfo GetTargetInfo(int devFamilyId, int devModelId)
        {
            foreach (TargetInfo item in targetsInfo)
                if (item.Identity.Family.Id == devFamilyId && item.Identity.Model.Id == devModelId)
                    return item;

            return null;
        }

        /// <summary>Gets the signature of a given target and core.</summary>
        /// <param name="familyId">The target family ID.</param>
        /// <param name="modelId">The target model ID.</param>
        /// <param name="binaryType">The binary type.</param>
        /// <param name="core">The target core.</param>
        public Signature GetSignature(int familyId, int modelId, BinaryType binaryType, byte? core)
        {
            // Get the target and return null on error
            TargetInfo info = GetTargetInfo(familyId, modelId);
            if (info == null) return null;

            // Return the signature
            return info.GetSignature(binaryType, core);
        }

        /// <summary>Gets all signatures for a given target.</summary>
        /// <param name="devFamilyId">The target family ID.</param>
        /// <param name="devModelId">The target model ID.</param>
        /// <param name="binaryType">The binary type to filter.</param>
        public Signature[] GetSignatures(int devFamilyId, int devModelId, BinaryType binaryType)
        {
            // Get the target
            TargetInfo info = GetTargetInfo(devFamilyId, devModelId);

            // Return signatures
            return
                ((info == null) ? null :
                info.Identity.Signatures.Where(item => item.Type == binaryType).ToArray()) ??
                new Signature[0];
        }

        /// <summary>Gets the signature of a given signature text.</summary>
        /// <returns>The target information or null on error.</returns>
        public Signature GetSignature(string signText, out string description)
        {
            return GetSignature(signText, null, out description);
        }

        /// <summary>Gets the signature of a given signature text.</summary>
        /// <returns>The target information or null on error.</returns>
        public Signature GetSignature(string signText, BinaryType osOrBoot)
        {
            return GetSignature(signText, osOrBoot, out string description);
        }

        /// <summary>Gets the signature of a given signature text.</summary>
        /// <returns>The target information or null on error.</returns>
        public Signature GetSignature(string signText, BinaryType? osOrBoot, out string description)
        {
            foreach (TargetInfo dev in targetsInfo)
                foreach (Signature sign in dev.Identity.Signatures)
                    if (sign.Sign == signText)
                    {
                        if (osOrBoot != null && sign.Type != osOrBoot) continue;

                        description = dev.Identity.Description;
                        return sign;
                    }

            description = "";
            return null;
        }

        /// <summary>Gets a list with the loaded target names.</summary>
        public string[] GetTdefNames()
        {
            return tdefNames.ToArray();
        }

        /// <summary>Loads the target(s) information from the directory.</summary>
        public void LoadTargetsInfo(string dirName)
        {
            if (Directory.Exists(dirName) == false) return;

            // Get the names
            string[] filenames = Directory.GetFiles(dirName, "*" + tDefFileExt);
            string[] pFilenames = Directory.GetFiles(dirName, "*" + pDefFileExt);

            // Products of each target
            Dictionary<string, List<string>> products = new Dictionary<string, List<string>>();

            // Add the filenames
            tdefNames.AddRange(filenames.Select(name => Path.GetFileNameWithoutExtension(name)));

            // Init an empty product list for each target
            foreach (string item in filenames)
                products.Add(Path.GetFileNameWithoutExtension(item), new List<string>());

            // Assign the products to the matrix files
            foreach (string item in pFilenames)
            {
                string[] value = Path.GetFileNameWithoutExtension(item).Split('.');
                if (value.Length > 1 && products.ContainsKey(value[1])) products[value[1]].Add(value[0]);
            }

            // Load all the matrix data
            foreach (KeyValuePair<string, List<string>> entry in products)
            {
                if (entry.Value.Any())
                {
                    targetsInfo.AddRange(entry.Value.Select(v =>
                    {
                        TargetInfo info = TargetInfo.Load(PathUtils.Combine(dirName, entry.Key + tDefFileExt));
                        info.ProductName = v;
                        return info;
                    }));
                }
                else
                {
                    targetsInfo.Add(TargetInfo.Load(PathUtils.Combine(dirName, entry.Key + tDefFileExt)));
                }
            }

            // Sort the list
            targetsInfo.Sort(new TargetInfoComparer());
        }

        #endregion
    }

    /// <summary>Compares target information by product name.</summary>
    class TargetInfoComparer : IComparer<TargetInfo>
    {
        /// <summary>Compares two target information items.</summary>
        public int Compare(TargetInfo x, TargetInfo y)
        {
            // Validate
            if (x.ProductName == null || y.ProductName == null) return string.Compare(x.ProductName, y.ProductName);

            // Compare
            return x.ProductName.CompareTo(y.ProductName);
        }
    }
}
