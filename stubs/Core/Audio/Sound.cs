// Stand-in for the PSM runtime: replaces the device's loaded sound. The file must exist; it is
// not decoded and nothing is heard, but a WAV file's length is read from its header, so that a
// player stops when the sound would have ended.

using System;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
    public class Sound : IDisposable
    {
        public bool IsDisposed { get; private set; }

        /// <summary>Throws FileNotFoundException when the sound file is missing.</summary>
        public Sound(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("sound file not found", filename);
            Duration = WavDuration(File.ReadAllBytes(filename));
        }

        /// <summary>How long the sound plays; zero when the file is not a WAV file.</summary>
        public TimeSpan Duration { get; private set; }

        // RIFF header: the fmt chunk's byte rate, then the data chunk's size
        private static TimeSpan WavDuration(byte[] wav)
        {
            if (wav.Length < 12 || System.Text.Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                return TimeSpan.Zero;
            int byteRate = 0;
            for (int at = 12; at + 8 <= wav.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, at, 4);
                int size = BitConverter.ToInt32(wav, at + 4);
                if (id == "fmt " && at + 16 <= wav.Length)
                    byteRate = BitConverter.ToInt32(wav, at + 16);
                else if (id == "data" && byteRate > 0)
                    return TimeSpan.FromSeconds((double)size / byteRate);
                at += 8 + size + (size & 1);
            }
            return TimeSpan.Zero;
        }

        public SoundPlayer CreatePlayer()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(Sound));
            return new SoundPlayer(Duration);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
