using ObvaVex.Components.Services;
using System.IO;
using System.Threading.Tasks;

namespace ObvaVex.Mobile.Contracts
{
    public interface IMobileDialogService : IDialogService
    {
        /// <summary>
        /// This method opens a file selection dialog and returns the name and stream of the file.
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="defaultFileName">Default file name</param>
        /// <param name="defaultExtension">Default file extension</param>
        Task<(Stream, string)> BrowseFile(string title, string defaultFileName, string defaultExtension);

        /// <summary>
        /// This method saves a file in the specified path.
        /// </summary>
        /// <param name="path">Path where the file will be saved.</param>
        Task<bool> SaveFile(params string[] path);
    }
}
