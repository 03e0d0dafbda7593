/*
 * Plays MP3 sounds embedded in the assembly through WASAPI output, one sound per instance, with a
 * mute flag shared by every instance. The constructor prepares the decoder and output device.
 * Play, Pause and Resume then act on that output, and each returns quietly when the sound could
 * not be loaded.
 */
using System.IO;
using System.Reflection;
using CSCore;
using CSCore.Codecs.MP3;
using CSCore.SoundOut;

namespace CallAdmin.Core.Audio {
    public class AudioPlayer {
        private readonly string _name;
        private readonly WasapiOut _output;

        static bool _muted = false;

        public AudioPlayer(string audio, long startFrom = 0) {
            this._name = audio;

            const string audioBaseAssembly = "CallAdmin.Sounds.";
            // For audio "beep" the lookup name is "CallAdmin.Sounds.beep.mp3"; when no such
            // resource exists, _output stays null.
            string fullPath = audioBaseAssembly + audio + ".mp3";

            Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(fullPath);

            if(resource != null) {
                IWaveSource waveSource = new DmoMp3Decoder(resource) {
                    Position = startFrom
                };

                this._output = new WasapiOut();
                this._output.Initialize(waveSource);
            }
        }

        public string GetAudio() {
            return this._name;
        }

        public void Play(float volume = 1.0f) {
            if (this._output == null) return;
            this._output.Volume = volume;

            this._output.Play();
        }

        public void Pause() {
            if (this._output == null) return;
            this._output.Pause();
        }

        public void Resume() {
            // Only Resume checks the mute flag.
            if (_muted) return;
            if (this._output == null) return;

            this._output.Resume();

        }

        public static void MuteAll() {
            _muted = true;
        }

        public static void unMuteAll() {
            _muted = false;
        }
    }
}
