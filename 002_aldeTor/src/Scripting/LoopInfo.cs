/*
 * Plain data holder: two public ints and no logic.
 */
namespace aldeTor.Scripting
{
   public class LoopInfo
   {
      public int return_instruction;
      public int count;

      // constructor
      public LoopInfo()
      {
      }
   }
}
