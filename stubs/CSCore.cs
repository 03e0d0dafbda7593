// Stand-in for CSCore (not served by NuGet here), with the members that Core/Audio/AudioPlayer.cs
// calls. Sound output is a device, so the output plays nothing.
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
    public class WasapiOut {
        public float Volume { get; set; } = 1.0f;

        public void Initialize(IWaveSource source) {
        }

        public void Play() {
        }

        public void Pause() {
        }

        public void Resume() {
        }
    }
}
