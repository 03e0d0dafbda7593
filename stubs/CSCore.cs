// Stand-in for CSCore (not served by NuGet here). Sound output is a device, so this plays nothing:
// it keeps the decoder's stream and the output's volume and state, with the members that
// Core/Audio/AudioPlayer.cs calls.
using System.IO;

namespace CSCore {
    public interface IWaveSource {
    }
}

namespace CSCore.Codecs.MP3 {
    public class DmoMp3Decoder : IWaveSource {
        private readonly Stream _stream;

        public DmoMp3Decoder(Stream stream) {
            _stream = stream;
        }

        public long Position {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }
    }
}

namespace CSCore.SoundOut {
    public enum PlaybackState { Stopped, Playing, Paused }

    public class WasapiOut {
        private IWaveSource _source;

        public float Volume { get; set; } = 1.0f;

        public PlaybackState PlaybackState { get; private set; } = PlaybackState.Stopped;

        public void Initialize(IWaveSource source) {
            _source = source;
        }

        public void Play() {
            if (_source != null) PlaybackState = PlaybackState.Playing;
        }

        public void Pause() {
            if (PlaybackState == PlaybackState.Playing) PlaybackState = PlaybackState.Paused;
        }

        public void Resume() {
            if (PlaybackState == PlaybackState.Paused) PlaybackState = PlaybackState.Playing;
        }
    }
}
