// Stand-in for the PSM runtime: replaces the device's pad. The buttons come from standard input,
// read by a background thread, one line a step; one frame is one GetData(0) call:
//   Down           names of GamePadButtons held together (any case), held for a short tap
//   Left Cross     (TapFrames calls) and then released (ReleaseFrames calls)
//   Down 30        held for exactly 30 frames, with no release after it
//   wait 10        nothing held for 10 frames (wait alone: for a tap and its release)
//   # comment      blank lines and lines starting with # are skipped
// An unknown word is reported once on standard error and ignored. While no step is queued, and
// after the end of input, nothing is held; GetData never waits for the reader.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Sce.PlayStation.Core.Input
{
    public static class GamePad
    {
        private const int TapFrames = 3;
        private const int ReleaseFrames = 3;

        private static readonly ConcurrentQueue<(GamePadButtons Buttons, int Frames)> steps =
            new ConcurrentQueue<(GamePadButtons Buttons, int Frames)>();
        private static readonly Dictionary<string, GamePadButtons> names =
            new Dictionary<string, GamePadButtons>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly object gate = new object();
        private static GamePadButtons held;
        private static int framesLeft;

        static GamePad()
        {
            foreach (GamePadButtons button in Enum.GetValues<GamePadButtons>())
                names[button.ToString()] = button;

            Thread reader = new Thread(ReadInput);
            reader.IsBackground = true;
            reader.Name = "GamePad standard input";
            reader.Start();
        }

        /// <summary>The pad's state for this frame. Only pad 0 exists; any other holds nothing.</summary>
        public static GamePadData GetData(int deviceIndex)
        {
            GamePadData data = new GamePadData();
            if (deviceIndex != 0)
                return data;

            lock (gate)
            {
                (GamePadButtons Buttons, int Frames) step;
                while (framesLeft == 0 && steps.TryDequeue(out step))
                {
                    held = step.Buttons;
                    framesLeft = step.Frames;
                }
                if (framesLeft > 0)
                {
                    data.Buttons = held;
                    framesLeft--;
                }
            }
            return data;
        }

        private static void ReadInput()
        {
            try
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    ParseLine(line);
            }
            catch (IOException e)
            {
                Console.Error.WriteLine("GamePad: standard input failed, nothing more is held: " + e.Message);
            }
        }

        private static void ParseLine(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return;

            int count = words.Length;
            int frames;
            bool timed = int.TryParse(words[count - 1], NumberStyles.None, CultureInfo.InvariantCulture, out frames);
            if (timed)
                count--;

            GamePadButtons buttons = 0;
            for (int i = 0; i < count; i++)
            {
                GamePadButtons button;
                if (words[i].Equals("wait", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (names.TryGetValue(words[i], out button))
                    buttons |= button;
                else if (reported.Add(words[i]))
                    Console.Error.WriteLine("GamePad: unknown word \"" + words[i] + "\" ignored");
            }

            if (timed)
            {
                steps.Enqueue((buttons, frames));
            }
            else
            {
                steps.Enqueue((buttons, TapFrames));
                steps.Enqueue((0, ReleaseFrames));
            }
        }
    }
}
