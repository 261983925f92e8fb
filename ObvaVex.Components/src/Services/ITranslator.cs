
namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Translates texts from one language into another.
	/// </summary>
	public interface ITranslator
	{
		/// <summary>
		/// Translates <paramref name="text"/>; languages are given by their ISO codes (for example "en", "it").
		/// </summary>
		/// <returns>The translated text, or <paramref name="text"/> itself when it cannot be translated.</returns>
		string Translate(string text, string sourceLanguage, string targetLanguage);
	}
}
