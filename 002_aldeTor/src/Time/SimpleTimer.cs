/*
 * Times intervals from a caller-supplied source: Start samples it, Stop stores the difference, and
 * GetCurrentElapsedTime reads the running interval. Unsigned subtraction keeps the result right
 * across a counter wrap.
 */
using System;

namespace aldeTor.Time
{
    public delegate UInt32 GetTimeCB();

    public class SimpleTimer
    {
        uint start_time;
        uint stop_time;
        public uint elapsed_time;
        GetTimeCB get_time;
        
        public SimpleTimer(GetTimeCB get_time_func)
        {
            get_time = get_time_func;
        }
        
        public void Start()
        {
            start_time = get_time();
        }
        
        public void Stop()
        {
            stop_time = get_time();
            elapsed_time = (stop_time - start_time);
        }
        
        public uint GetCurrentElapsedTime()
        {
            return get_time() - start_time;
        }
    }

}
