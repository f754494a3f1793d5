using System;
using System.Reflection;

namespace aldeTor.Scripting
{
   public struct ScriptInstruction
   {
      public string method;
      public MethodInfo method_info;
      public string[] args;

      // constructor
      public ScriptInstruction(string method, string[] args)
      {
         this.method_info = null;
         // The array is copied, so the caller's array and this instruction never share edits.
         this.args = (string[])args.Clone();
         this.method = method;
      }

      // constructor with string and comma-separated args
      public ScriptInstruction(string method, string args)
      {
         this.method_info = null;
         this.method = method;

         // special trap for 'goto' which is a reserved word in c#
         if(this.method.Equals("goto"))
            this.method = "mgoto";
         else if(this.method.Equals("do"))
            this.method = "mdo";
         else if(this.method.Equals("loop"))
            this.method = "mloop";

         // split the args on commas and trim each one
         string[] seperators = { "," };
         // Splitting never gives an empty array. An empty args string yields one empty argument,
         // and "a,,b" keeps the blank middle one.
         this.args = args.Split(seperators, StringSplitOptions.None);
         for(int i=0; i<this.args.GetLength(0); i++)
            this.args[i] = this.args[i].Trim();
      }
   }
}
