/*
 * Named trigger state: SetTrigger turns it on, and Loop adds time to elapsed_time.
 */
namespace aldeTor.Triggers
{
   public class Trigger
   {
      public string name;
      public bool on;
      public uint elapsed_time;

      // constructor
      public Trigger()
      {
      }
   }
}
