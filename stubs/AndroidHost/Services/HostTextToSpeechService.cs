// Stand-in for the text-to-speech service on Android (DroidTextToSpeechService): the phrase is written to the log.
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Speaks a phrase.
    /// </summary>
    public class HostTextToSpeechService : ITextToSpeechService
    {
        public void Speak(string phrase)
        {
            HostLog.Write($"speak \"{phrase}\"");
        }
    }
}
