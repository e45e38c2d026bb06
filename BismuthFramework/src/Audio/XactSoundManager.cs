using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Bismuth.Framework.Audio
{
    /// <summary>
    /// Plays the cues of one XACT sound bank through MonoGame's AudioEngine.
    /// </summary>
    public class XactSoundManager : ISoundManager
    {
        private readonly AudioEngine _audioEngine;
        private readonly WaveBank _waveBank;
        private readonly SoundBank _soundBank;

        /// <summary>
        /// Takes the paths of the .xgs settings, the .xwb wave bank and the .xsb sound bank.
        /// </summary>
        public XactSoundManager(string settingsFile, string waveBankFile, string soundBankFile)
        {
            _audioEngine = new AudioEngine(settingsFile);
            _waveBank = new WaveBank(_audioEngine, waveBankFile);
            _soundBank = new SoundBank(_audioEngine, soundBankFile);
        }

        public void PlayCue(string cueName)
        {
            _soundBank.PlayCue(cueName);
        }

        public ICue GetCue(string cueName)
        {
            return new XactCue(_soundBank.GetCue(cueName));
        }

        public void Update(GameTime gameTime)
        {
            _audioEngine.Update();
        }

        private class XactCue : ICue
        {
            private readonly Cue _cue;

            public XactCue(Cue cue)
            {
                _cue = cue;
            }

            public void Play()
            {
                _cue.Play();
            }

            public void Stop()
            {
                _cue.Stop(AudioStopOptions.Immediate);
            }
        }
    }
}
