/*
 * Writes a crash report for an unhandled exception into a CrashLogsQueue folder under the user's
 * documents folder. The text starts with the lines of an optional LogInfos/logInfos.nfo file,
 * followed by the event args and the exception, then any extra lines a
 * DetailedUnhandledExceptionEventArgs carries. The file name combines the local time to the
 * second, the second line of the info file and an id taken from its first line.
 */
using System;
using System.Text;

namespace ObvaVex.Mobile.Helpers
{
    using ObvaVex.Utils;
    using System.IO;

    /// <summary>
    /// Provides static method to handle a callback for an exception, generating a document in the final.
    /// </summary>
    public class LogFileGenerator
    {
        /// <summary>
        /// Handles the UnhandledException event of the AppDomain control.
        /// </summary>
        /// <remarks>
        /// The crash log will be stored in "CrashLogsQueue" Folder.
        /// </remarks>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="UnhandledExceptionEventArgs"/> instance containing the event data.</param>
        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Plain UnhandledExceptionEventArgs carry no extra lines, so an empty array is used.
            var moreDetails = (e as DetailedUnhandledExceptionEventArgs)?.MoreDetails ?? new string[0];

            var myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            var exceptionPath = PathUtils.Combine(myDocsPath, "CrashLogsQueue");
            var logInfosFile = PathUtils.Combine(myDocsPath, "LogInfos", "logInfos.nfo");

            //ensure directory is created
            if (!Directory.Exists(exceptionPath))
            {
                Directory.CreateDirectory(exceptionPath);
            }

            var idInfo = "";
            string[] logInfos = null;

            var exceptionMessageBuilder = new StringBuilder();

            if (File.Exists(logInfosFile))
            {
                logInfos = File.ReadAllLines(logInfosFile);

                if (logInfos != null && logInfos.Length > 0)
                {

                    var idInfoSplit = logInfos[0].Split(':');

                    // The id is the part after the colon only when the first line has exactly one
                    // colon, so "Id:abc" gives abc, while "Id:a:b" or a line without a colon falls
                    // back to a new GUID.
                    idInfo = idInfoSplit.Length == 2 ? idInfoSplit[1] : null;

                    if (string.IsNullOrEmpty(idInfo))
                    {
                        idInfo = Guid.NewGuid().ToString();
                    }

                    exceptionMessageBuilder.AppendLine("Device Informations:");

                    logInfos.ForEach(i => { exceptionMessageBuilder.AppendLine(i); });

                    exceptionMessageBuilder.AppendLine();
                }
            }

            exceptionMessageBuilder.AppendLine(e.ToString());
            exceptionMessageBuilder.AppendLine(e.ExceptionObject.ToString());

            if (moreDetails.Length > 0)
            {
                exceptionMessageBuilder.AppendLine();
                exceptionMessageBuilder.AppendLine("More Details:");
                moreDetails.ForEach(s => { exceptionMessageBuilder.AppendLine(s); });
            }

            // Without an info file both name parts stay empty, which gives a name like
            // log_<time>__.txt.
            var DeviceName = logInfos != null && logInfos.Length > 1 ? logInfos[1] : null;

            var logFileName = $"log_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_{DeviceName}_{idInfo}.txt";
            var logFilePath = PathUtils.Combine(exceptionPath, logFileName);

            // An existing file with the same name is kept, so a second crash within the same
            // second and with the same info writes nothing.
            if (!File.Exists(logFilePath))
            {
                using (StreamWriter writer = File.CreateText(logFilePath))
                {
                    writer.Write(exceptionMessageBuilder.ToString());
                }
            }
        }
    }
}
