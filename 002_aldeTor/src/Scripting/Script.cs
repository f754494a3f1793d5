/*
 * Turns a line-based script text file into an ordered instruction list plus trigger-event entries.
 * It also writes them back in the same layout, finds labels by index and deep-copies a script.
 * Each non-comment line is split at its first whitespace run into a method and a remainder.
 * ScriptInstruction then splits the remainder on commas into trimmed args.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using aldeTor.Helpers;

namespace aldeTor.Scripting
{
   public class Script
   {
      // name of this script
      public string name;

      // engine name
      public string ScriptEngine;

      // instruction queue
      public List<ScriptInstruction> instructions;

      // trigger event list
      public List<ScriptTriggerEvent> trigger_events;


      // constructor
      public Script()
      {
         this.name = "script";
         this.instructions = new List<ScriptInstruction>();
         this.trigger_events = new List<ScriptTriggerEvent>();
      }

      // returns false if fails
      public bool Load(string filename)
      {
         string line;
         // Splitting with a count of 2 gives at most the method and the untouched remainder, e.g.
         // "move 1, 2" -> ["move", "1, 2"].
         Regex r = new Regex(@"\s+");

         if(!File.Exists(filename))
            return false;

         // get the name
         this.name = Path.GetFileNameWithoutExtension(filename).ToLower();

         // open file
         StreamReader input_stream = File.OpenText(filename);
         // Each line is trimmed, then skipped if empty or starting with '#' or '/', so a single
         // leading '/' also marks a comment.
         while((line = input_stream.ReadLine()) != null)
         {
            // clean up
            line = line.Trim();

            // skip comments and empty lines
            if(line.Length < 1 || line[0] == '#' || line[0] == '/')
               continue;

            // split method and params
            string[] components = r.Split(line, 2);
            if(components.GetLength(0) < 1)
               continue;

            // get method and skip if zero length
            string method = components[0].Trim().ToLower();
            // Lowercasing makes keywords such as scriptengine and trigger_event case-insensitive.
            if(method.Length < 1)
               continue;

            // With no remainder, ScriptEngine keeps its previous value.
            if(method.Equals("scriptengine"))
            {
               if(components.GetLength(0) >= 2)
               {
                  this.ScriptEngine = components[1];
               }
            }
            else if(method.Equals("trigger_event"))
            {
               // Layout is "trigger_event <trigger> <method> [args]", split twice more, e.g.
               // "trigger_event Hit Play boom, 2" -> trigger "hit", method "play", args
               // ["boom","2"].
               ScriptTriggerEvent trigger_event;

               if(components.GetLength(0) < 2)
                  continue;

               // get the trigger name
               components = r.Split(components[1], 2);
               // A trigger name with nothing after it is dropped.
               if(components.GetLength(0) < 2)
                  continue;
               // The local is filled field by field without new, so every field must be assigned
               // before Add stores it.
               trigger_event.trigger_name = components[0].Trim().ToLower();
               trigger_event.disabled = false;

               // get the method
               components = r.Split(components[1], 2);
               method = components[0].Trim().ToLower();
               if(method.Length < 1)
                  continue;

               // get the params
               string parms;
               // With no params the text is "", which ScriptInstruction splits into one empty arg,
               // not zero args.
               if(components.GetLength(0) > 1)
                  parms = components[1].Trim();
               else
                  parms = "";

               // build the instruction and push onto our queue
               trigger_event.instruction = new ScriptInstruction(method, parms);
               this.trigger_events.Add(trigger_event);
            }
            else
            {
               // get the params
               string parms;
               if(components.GetLength(0) > 1)
                  parms = components[1].Trim();
               else
                  parms = "";

               // build the instruction and push onto our queue
               ScriptInstruction instruction = new ScriptInstruction(method, parms);
               // File order is kept, so instruction indexes match what FindLabel returns.
               this.instructions.Add(instruction);
            }
         }
         input_stream.Close();

         return true;
      }

      // returns false if fails
      public bool Save(string filename)
      {
         // The whole text is built in memory and written once; a write exception makes Save return
         // false.
         string summary = "";

         if(!String.IsNullOrEmpty(this.ScriptEngine))
            summary += "scriptengine " + this.ScriptEngine + "\n\n";

         summary += "# Instructions\n";
         foreach(ScriptInstruction instruction in this.instructions)
         {
            summary += instruction.method;
            // Args are rejoined with bare commas; Load trims them, so "a, b" comes back as "a,b".
            if(instruction.args.GetLength(0) > 0)
            {
               summary += " ";
               summary += String.Join(",", instruction.args);
            }
            summary += "\n";
         }
         summary += "\n\n";
         
         // Section headers start with '#', so Load skips them on reload.
         summary += "# Event Actions\n";
         foreach(ScriptTriggerEvent trigger_event in this.trigger_events)
         {
            // The disabled flag is not written; Load sets it false.
            summary += "trigger_event ";
            summary += trigger_event.trigger_name;
            summary += " ";
            summary += trigger_event.instruction.method;
            if(trigger_event.instruction.args.GetLength(0) > 0)
            {
               summary += " ";
               summary += String.Join(",", trigger_event.instruction.args);
            }
            summary += "\n";
         }

         try{
            File.WriteAllText(filename, summary);
         }catch{
            return false;
         }
         return true;
      }

      // finds index of label. returns -1 if not found
      public int FindLabel(string name)
      {
         // Linear scan: the first "label" instruction whose first arg equals name exactly
         // (case-sensitive) wins, e.g. "label start" at index 3 gives 3.
         for(int i=0; i<this.instructions.Count; i++)
         {
            if(this.instructions[i].method.Equals("label") &&
               this.instructions[i].args.GetLength(0) > 0 &&
               this.instructions[i].args[0].Equals(name))
               return i;
         }
         return -1;
      }

      // deep clone
      public Script Clone()
      {
         int i=0;
         Script obj = new Script();
         ScriptInstruction instruction;
         ScriptTriggerEvent trigger_event;

         obj.name = this.name;

         // clone instructions
         for(i=0; i<this.instructions.Count; i++)
         {
            // This constructor clones the args array and resets method_info, and it does not remap
            // names, so "mgoto" stays as is.
            instruction = new ScriptInstruction(this.instructions[i].method, this.instructions[i].args);
            obj.instructions.Add(instruction);
         }

         // clone trigger events
         for(i=0; i<this.trigger_events.Count; i++)
         {
            // disabled is reset to false rather than copied, and the args array is cloned so the
            // two scripts share none.
            trigger_event = new ScriptTriggerEvent();
            trigger_event.disabled = false;
            trigger_event.trigger_name = this.trigger_events[i].trigger_name;
            trigger_event.instruction.method = this.trigger_events[i].instruction.method;
            trigger_event.instruction.args = (string[])this.trigger_events[i].instruction.args.Clone();
            obj.trigger_events.Add(trigger_event);
         }

         return obj;
      }
   }
}
