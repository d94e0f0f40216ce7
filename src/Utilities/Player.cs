using System;
using System.IO;
using System.Media;
using System.Reflection;
using RalveRel.Enums;
using RalveRel.Handlers;
using RalveRel.ViewModel;

namespace RalveRel.Utilities
{
    /// <summary>
    /// Plays the kiosk's sounds from Resources/Sounds/&lt;language&gt;/&lt;sound&gt;.wav beside the
    /// program. Without a language the device's current language is used.
    /// </summary>
    public static class Player
    {
        public static void Play(SOUND_TYPE sound, string language = null)
        {
            try
            {
                language ??= MainViewModel.Instance.Device?.Language?.LanguageCode ?? "TR";
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Sounds", language, sound.ToString().ToLowerInvariant() + ".wav");
                new SoundPlayer(path).Play();
            }
            catch (Exception e)
            {
                // A sound that cannot be played never stops the caller.
                LogHandler.Log("Sound could not be played: " + e.Message);
            }
        }
    }
}
