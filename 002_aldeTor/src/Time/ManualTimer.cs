/*
 * Holds the elapsed time between two caller-given timestamps, computed by unsigned subtraction in
 * Stop.
 */
namespace aldeTor.Time
{
    public class ManualTimer
    {
        public uint start_time;
        public uint elapsed_time;

        public void Start(uint time)
        {
            start_time = time;
        }

        public void Stop(uint time)
        {
            elapsed_time = time - start_time;
        }
    }
}
