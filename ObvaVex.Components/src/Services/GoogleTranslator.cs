/*
 * Translates text by downloading the translate.google.com page for it and cutting the translation
 * out of the returned HTML. Translate sends a request only when the two language codes differ, and
 * then calls TaskUtils.Delay with a random value; TranslateText builds the query, fetches it and
 * parses it, returning the input text unchanged on any failure.
 */
using System;
using System.Net;
using System.Text;
using ObvaVex.Components.Entities;
using ObvaVex.Utils;

namespace ObvaVex.Components.Services
{
	public class GoogleTranslator : ServicesEntity, ITranslator
	{
		public GoogleTranslator()
		{
		}

		public string Translate(string text, string sourceLanguage, string targetLanguage)
		{
			// The comparison is ordinal and case-sensitive, so "EN" and "en" still lead to a
			// request.
			if (!string.Equals(sourceLanguage, targetLanguage))
			{
				string result = TranslateText(text, sourceLanguage, targetLanguage);
				// random.Next(100) yields 0 to 99, so the delay value lies between 100 and 199.
				TaskUtils.Delay(random.Next(MIN_DELAY) + MIN_DELAY);
				return result;
			}

			return text;
		}

		/// <summary>
		/// Translate the given text. From "Get translate.goole.com result from http request"
		/// http://stackoverflow.com/questions/26714426/what-is-the-meaning-of-google-translate-query-params/26814566#26814566
		/// http://stackoverflow.com/questions/6428797/get-translate-goole-com-result-from-http-request
		/// </summary>
		private string TranslateText(string text, string sourceLanguage, string targetLanguage)
		{
			const string userAgent = "Mozilla/5.0";

			string encodedSourceText = WebUtility.UrlEncode(text);

			var sb = new StringBuilder("https://translate.google.com/?hl=en"); // "www.google.com/translate_a/t" is deprecated and prone to temporary blocking
			sb.Append("&text=").Append(encodedSourceText);
			sb.Append("&sl=").Append(sourceLanguage.ToLower());
			sb.Append("&tl=").Append(targetLanguage.ToLower());

			string result = null;

			try
			{
				result = new WebClient() { Encoding = Encoding.UTF8, Headers = { { HttpRequestHeader.UserAgent, userAgent }, { HttpRequestHeader.AcceptCharset, "UTF-8" } } }.DownloadString(sb.ToString());
			}
			catch (Exception ex)
			{
				// A failed download is only logged; result stays null and the original text is
				// returned below.
				LoggerService.Error($"URL='{sb}'", ex);
			}

			if (string.IsNullOrEmpty(result))
			{
				return text;
			}

			// Takes the first span with a title attribute, skips to the end of its opening tag and
			// keeps the text up to the next closing span; for example, <span
			// title="x">Hallo</span> yields Hallo.
			int index = result.IndexOf("<span title=\"");
			if (index < 0)
			{
				return text;
			}
			result = result.Substring(index + "<span title=\"".Length);
			index = result.IndexOf(">");
			if (index < 0)
			{
				return text;
			}
			result = result.Substring(index + 1);
			index = result.IndexOf("</span>");
			if (index < 0)
			{
				return text;
			}
			result = result.Substring(0, index);

			return WebUtility.HtmlDecode(result);
		}

		private const int MIN_DELAY = 100;

		private Random random = new Random();
	}
}
