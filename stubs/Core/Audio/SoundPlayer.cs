// Stand-in for the PSM runtime: replaces the device's sound player. It keeps volume, pan, loop
// and status; Play and Stop change the status, and a sound that does not loop stops once its
// length has passed. Nothing is heard.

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
        private SoundStatus status = SoundStatus.Stopped;
        private readonly TimeSpan duration;
        private readonly System.Diagnostics.Stopwatch playing = new System.Diagnostics.Stopwatch();

        public SoundStatus Status
        {
            get
            {
                if (status == SoundStatus.Playing && !Loop && playing.Elapsed >= duration)
                    status = SoundStatus.Stopped;
                return status;
            }
            private set { status = value; }
        }

        internal SoundPlayer(TimeSpan duration)
        {
            this.duration = duration;
        }

        public void Play()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(SoundPlayer));
            Status = SoundStatus.Playing;
            playing.Restart();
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
