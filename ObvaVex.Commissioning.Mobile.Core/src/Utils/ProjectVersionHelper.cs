using System;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Helper methods to work with project version.
    /// </summary>
    public static class ProjectVersionHelper
    {
        /// <summary>
        /// Converts a byte array to string representation.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ToString(byte[] data)
        {
            if (data.Length != 4) throw new Exception("Invalid Length");

            var versionString = $"{data[0]}.{data[1]}.{data[2]}";

            if (data[3] != 0)
                versionString = $"{versionString}.{(char)data[3]}";

            return versionString;
        }

        /// <summary>
        /// Converts a string representation to a byte array.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] ToByteArray(string data)
        {
            var arrayDataStrings = data.Split(new char[] { '.' });

            if (arrayDataStrings.Length != 3 && arrayDataStrings.Length != 4)
                throw new Exception("Invalid Length");

            var returnArray = new byte[4];

            for (int i = 0; i < arrayDataStrings.Length; i++)
            {
                switch (i)
                {
                    case 0:
                    case 1:
                    case 2:
                        returnArray[i] = byte.Parse(arrayDataStrings[i]);
                        break;

                    case 3:
                        returnArray[i] = (byte)char.Parse(arrayDataStrings[i]);
                        break;
                }
            }

            return returnArray;
        }
    }
}
