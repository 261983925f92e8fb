namespace ObvaVex.Components.Services
{
	/// <summary>
	/// The file operations that a platform offers to shared code.
	/// </summary>
	public interface IFileSystem
	{
		/// <summary>Deletes the file if it exists.</summary>
		void DeleteFile(string path);
	}
}
