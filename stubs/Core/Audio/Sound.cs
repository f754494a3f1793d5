// Stand-in for the PSM runtime: replaces the device's loaded sound. The file must exist; it is
// not decoded and nothing is heard.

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
        }

        public SoundPlayer CreatePlayer()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(Sound));
            return new SoundPlayer();
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
