using System;
using Xamarin.Essentials;
using Android.Runtime;
using Android.Speech.Tts;
using Android.OS;
using ObvaVex.Commissioning.Mobile.Services.Contracts;


namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    /// <summary>
    /// Implementation of <see cref="ITextToSpeechService"/>.
    /// </summary>
    public class DroidTextToSpeechService : Java.Lang.Object, ITextToSpeechService, TextToSpeech.IOnInitListener
    {
        private string toSpeak = default;
        private TextToSpeech speaker = default;

        /// <summary>
        /// Creates a new instance of <see cref="DroidTextToSpeechService"/> class.
        /// </summary>
        public DroidTextToSpeechService()
        {

        }

        public void OnInit([GeneratedEnum] OperationResult status)
        {
            if (status.Equals(OperationResult.Success))
            {
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }

        /// <summary>
        /// Speak a phrase.
        /// </summary>
        /// <param name="phrase">The phrase to speak.</param>
        public void Speak(string phrase)
        {
            toSpeak = phrase;
            if (speaker == null)
            {
                speaker = new TextToSpeech(Platform.AppContext, this);
            }
            else
            {
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }
    }
}
