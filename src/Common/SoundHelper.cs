/*
 * Plays a WAV sound that is embedded in the application's resources.
 */
using System;
using System.Media;
using System.Windows;

namespace VisibilityWPF.Common
{
    static class SoundHelper
    {
        /// <summary>
        /// The sound is loaded from a pack URI once, when the class is first used, and shared by
        /// every call after that.
        /// </summary>
        static SoundPlayer soundPlayer = new SoundPlayer(Application.GetResourceStream(new Uri("pack://application:,,,/audio/audio.wav", UriKind.Absolute)).Stream);
        public static void PlaySound()
        {
            soundPlayer.Play();
        }
    }
}
