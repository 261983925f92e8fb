using System;
using System.IO;

namespace ObvaVex.CloudServices.Utils
{
    public static class WebPath
    {
        /// <summary>
        /// Usefull for URI paths, cause "/" are substituted by "\" on release version
        /// </summary>
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths).Replace('\\','/');
        }
    }
}
