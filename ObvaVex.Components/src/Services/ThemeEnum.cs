
namespace ObvaVex.Components.Services
{
	/// <summary>
	/// The application theme, kept in the registry under "DarkTheme".
	/// </summary>
	public enum ThemeEnum
	{
		/// <summary>No theme chosen yet.</summary>
		NotDefined,
		/// <summary>Also ON (the light on), DefaultLightTheme.</summary>
		Light,
		/// <summary>Also OFF (the light off), DefaultDarkTheme.</summary>
		Dark
	}
}
