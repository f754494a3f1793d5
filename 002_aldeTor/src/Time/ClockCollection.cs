/*
 * Turns stopwatch time into a per-loop step and passes it to named TimeAccumulator clocks. Loop
 * measures the milliseconds since its previous call, or uses a forced step, then caps the delta at
 * max_loop_delta (32 unless changed) and feeds it to every clock. Clocks are found by name and
 * created on first use. Until Start runs, the stopwatch reads 0 and loops pass no time.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace aldeTor.Time
{
    public class ClockCollection
    {
        Stopwatch stopwatch;
        uint prev_time;
        uint loop_delta_raw;
        uint max_loop_delta;
        uint loop_delta;

        List<TimeAccumulator> clocks;
        Dictionary<string, TimeAccumulator> clocks_by_name;


        public ClockCollection()
        {
            prev_time = 0;
            max_loop_delta = 32;

            stopwatch = new Stopwatch();
           
            clocks = new List<TimeAccumulator>();
            clocks_by_name = new Dictionary<string, TimeAccumulator>();

            TimeAccumulator default_clock = new TimeAccumulator();
            clocks.Add(default_clock);
            // Both keys map to one object that sits once in clocks, so it advances once per Loop.
            clocks_by_name[""] = default_clock;
            clocks_by_name["default"] = default_clock;
        }

        /// <summary>
        /// Returns the named clock, creating and registering one on first use, so even reading a
        /// speed creates the clock.
        /// </summary>
        TimeAccumulator GetClock(string name)
        {
            TimeAccumulator clock = null;
            clocks_by_name.TryGetValue(name, out clock);
            if (clock == null)
            {
                clock = new TimeAccumulator();
                clocks_by_name[name] = clock;
                clocks.Add(clock);
            }
            return clock;
        }

        public bool SetSpeed(string clock, float speed)
        {
            TimeAccumulator ca = GetClock(clock);
            if (ca == null)
            {
                return false;
            }
            ca.SetSpeed(speed);
            return true;
        }

        public float GetSpeed(string clock)
        {
            TimeAccumulator ca = GetClock(clock);
            if (ca == null)
            {
                return 1;
            }
            return ca.GetSpeed();
        }

        public uint GetLoopDelta(string clock)
        {
            TimeAccumulator ca = GetClock(clock);
            if (ca == null)
            {
                return 0;
            }
            return ca.GetLoopDelta();
        }

        public void Start()
        {
            stopwatch.Start();
        }

        public uint GetRawElapsedTime()
        {
            // Milliseconds since the last Loop, uncapped.
            return ((uint)stopwatch.ElapsedMilliseconds - prev_time);
        }

        public void SetMaxLoopDelta(uint msec)
        {
            max_loop_delta = msec;
        }
  
        public void Loop()
        {
            Loop(false, 0);
        }

        public void Loop(bool force_step, uint force_step_time)
        {
            uint cur_time;

            if (force_step == false) {
                cur_time = (uint)stopwatch.ElapsedMilliseconds;
            } else {
                cur_time = prev_time + force_step_time;
            }
            // Example: prev_time 1000 and a stopwatch reading of 1100 give 100 here, which is
            // capped to 32 below. If forced steps have run ahead of the stopwatch, the unsigned
            // difference wraps and the cap limits it.
            loop_delta_raw = (uint)(cur_time - prev_time);
            // prev_time takes the full reading, not the capped one, so time beyond the cap is
            // dropped rather than carried into later loops.
            prev_time = cur_time;
            loop_delta = (uint)System.Math.Min(loop_delta_raw, max_loop_delta);

            foreach (TimeAccumulator clock in clocks)
            {
                clock.Loop(loop_delta);
            }
        }
    }
}
