// Stand-in for the PSM runtime: replaces the device's sound player. It keeps volume, pan, loop
// and status; Play and Stop change the status. Nothing is heard, and a sound plays until stopped.

using System;

namespace Sce.PlayStation.Core.Audio
{
    public enum SoundStatus
    {
        Stopped,
        Playing,
    }

    public class SoundPlayer : IDisposable
    {
        private bool disposed;

        public float Volume { get; set; } = 1.0f;
        public float Pan { get; set; }
        public bool Loop { get; set; }
        public SoundStatus Status { get; private set; } = SoundStatus.Stopped;

        internal SoundPlayer()
        {
        }

        public void Play()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(SoundPlayer));
            Status = SoundStatus.Playing;
        }

        public void Stop()
        {
            Status = SoundStatus.Stopped;
        }

        public void Dispose()
        {
            Status = SoundStatus.Stopped;
            disposed = true;
        }
    }
}
