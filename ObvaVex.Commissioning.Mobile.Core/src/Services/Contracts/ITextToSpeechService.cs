/*
 * Speaks a text phrase aloud.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface ITextToSpeechService
    {
        void Speak(string phrase);
    }
}
