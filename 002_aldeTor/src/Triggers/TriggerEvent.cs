namespace aldeTor.Triggers
{
   // generic args base class
   public class TriggerEventArgs
   {
      /// <summary>
      /// Callbacks cast args to the subclass they expect, so the args object must match the
      /// callback it is registered with.
      /// </summary>
      public TriggerEventArgs()
      {
      }
   }

   // the main class
   public class TriggerEvent
   {
      public bool dead;                        // set to true to remove from scheduling
      public uint id;                          // unique id. used for faster searching
      /// <summary>
      /// Negative values also repeat forever, since only counts above zero are checked.
      /// </summary>
      public int repeat_count;                 // repeat this many times (0 = every time)
      public uint fired_count;                 // how many times this event has fired
      public uint last_fired_time;             // the amount of time elapsed for the trigger upon the last firing
      public string trigger_name;              // name of the trigger this event is woven to
      public TriggerEventDelegate callback;    // function to call when trigger is set to on
      public TriggerEventArgs args;            // generic data to pass as args to delegate

      // constructor
      public TriggerEvent()
      {
      }
   }
}
