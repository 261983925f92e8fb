using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile
{
	/// <summary>
	/// Names of the registry (settings) keys the application stores.
	/// </summary>
	public static class RegistryKeys
	{
		/// <summary>
		/// Second part of the key of the cloud tenant (see <see cref="GetProductKey"/>).
		/// </summary>
		public static string TENANT_KEY => "TenantName";

		/// <summary>
		/// Second part of the key of the cloud user name.
		/// </summary>
		public static string USER_KEY => "UserName";

		/// <summary>
		/// Second part of the key of the cloud password.
		/// </summary>
		public static string PASSWORD_KEY => "Password";

		/// <summary>
		/// Keys that a restored backup must not overwrite: the session tokens of this installation, which are
		/// read before the restore and written back after it.
		/// </summary>
		public static IReadOnlyList<string> NoBackup { get; } = new[] { "ContentToken", "RedAuthToken", "RedRefreshToken" };

		/// <summary>
		/// Builds the key of a setting that belongs to one product, device or item: the name followed by each
		/// qualifier (an absent qualifier keeps its place as an empty part), joined by '_'.
		/// </summary>
		/// <param name="name">The name of the setting.</param>
		/// <param name="qualifiers">What the setting belongs to (product id, serial number, version...).</param>
		/// <returns>The registry key.</returns>
		public static string GetProductKey(string name, params object[] qualifiers)
		{
			return string.Join("_", new[] { name }.Concat((qualifiers ?? new object[0]).Select(q => q?.ToString() ?? string.Empty)));
		}
	}
}
