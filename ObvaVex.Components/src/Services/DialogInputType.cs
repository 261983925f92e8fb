
namespace ObvaVex.Components.Services
{
	/// <summary>
	/// The kind of value an input dialog asks for, which sets its keyboard.
	/// </summary>
	public enum DialogInputType
	{
		/// <summary>Free text (also Text, PlainText, All).</summary>
		Default,
		Password,
		/// <summary>A password that can also come from an NFC tag (also NumericPassword).</summary>
		PasswordNFC,
		Email,
		/// <summary>An integer number (also Numeric).</summary>
		NumberOnly,
		NumberDecimal
	}
}
