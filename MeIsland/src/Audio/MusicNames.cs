/*
 * Holds the song cue names and switches the single music track that is playing, stopping the
 * previous cue before starting a new one.
 */
using Bismuth.Framework.Audio;

namespace MeIsland.Audio
{
    public static class MusicNames
    {
        public const string Song001 = "song001";
        public const string Song002 = "song002";
        public const string Song003 = "song003";
        public const string Winner = "Winner";
        public const string KobraRunningAlongTheStream = "KobraRunningAlongTheStream";

        private static ICue _song;
        private static string _currentSongName;

        public static void Play(string songName)
        {
            if (MainGame.Instance.Configuration.Audio.IsMusicEnabled)
            {
                // Asking for the track already playing does nothing. While music is disabled the
                // request is ignored and the name is not recorded.
                if (_currentSongName != songName)
                {
                    if (_song != null)
                        _song.Stop();

                    _currentSongName = songName;
                    _song = MainGame.Instance.SoundManager.GetCue(songName);
                    _song.Play();
                }
            }
        }
    }
}
