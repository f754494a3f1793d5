using System;

namespace aldeTor.Time
{
    /// <summary>
    /// A clock that runs at a speed relative to real time: each Loop takes a real delta and turns
    /// it into a scaled delta, carrying the fraction of a millisecond over to the next loop so a
    /// slowed clock loses no time. Speed 0 stops it.
    /// </summary>
    public class TimeAccumulator
    {
        float speed;
        float remainder;
        uint loop_delta;
        uint total_time;

        public TimeAccumulator()
        {
            speed = 1.0f;
        }

        public void SetSpeed(float speed)
        {
            this.speed = speed;
        }

        public float GetSpeed()
        {
            return speed;
        }

        public void Loop(uint time_delta)
        {
            float scaled = time_delta * speed + remainder;
            // Example: speed 0.5 and deltas of 1 give 0, 1, 0, 1...
            loop_delta = (uint)Math.Max(0.0f, (float)Math.Floor(scaled));
            remainder = Math.Max(0.0f, scaled - loop_delta);
            total_time += loop_delta;
        }

        public uint GetLoopDelta()
        {
            return loop_delta;
        }

        public uint GetTotalTime()
        {
            return total_time;
        }

        public void SetTotalTime(uint time)
        {
            total_time = time;
        }
    }
}
