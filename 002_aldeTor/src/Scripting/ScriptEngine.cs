/*
 * Runs a cloned Script as a list of named instructions. Each name is resolved by reflection to a
 * public method on this engine's runtime type and cached in the instruction's method_info. The
 * resolved method receives the instruction's state, the frame's elapsed time and its string
 * arguments, and its return code steers Loop: NextInstruction advances, Wait ends the frame, Exit
 * stops the script, and Continue runs on from wherever a jump set current_instruction. Loop is
 * meant to be called each frame after SetScript, and it runs at most 100 instructions per call.
 * Jumps and mdo/mloop share current_instruction and the loop_infos stack.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using aldeTor.Scripting;

namespace aldeTor.Scripting
{
	public class ScriptEngine
	{
		//--------------------------- Public
		const int MAX_INSTRUCTIONS_PER_LOOP = 100;
		
		//---- State
		public Script					script;
		/// <summary>
		/// Total time and call count, summed over all Loop calls, independent of the current
		/// instruction.
		/// </summary>
		public uint						elapsed_time;
		public uint						loops;
		
		//---- Current Instruction
		public int						current_instruction;
		/// <summary>
		/// Holds the running instruction, how many times it has been invoked and the time it has
		/// accumulated; LoadInstruction resets both counts.
		/// </summary>
		public ScriptInstructionState	current_instruction_state;
		
		//---- Loop infos
		public List<LoopInfo>			loop_infos;
		
		//--------------------------- Private
		Type		type;
		/// <summary>
		/// Argument array reused for every Invoke in Loop, avoiding an allocation per instruction.
		/// </summary>
		object[]	args;
		/// <summary>
		/// Shared by sleep and sleep_rand, and set only on an instruction's first invocation.
		/// </summary>
		uint		sleep_wake_time;
		
	
		///////////////////////////////////////////////
		//
		//	Main Functions
		//
		///////////////////////////////////////////////
		//------------------------------
		public ScriptEngine()
		{
			script			= null;
			current_instruction	= -1;
			type			= GetType();
			
			loop_infos	= new List<LoopInfo>();
			args		= new object[3];
		}

		//------------------------------
		public void SetScript(Script script)
		{
			// The engine runs its own copy and starts at instruction 0; an empty script leaves
			// current_instruction at -1.
			this.script			= script.Clone();
			current_instruction	= 0;
			LoadCurrentInstruction();
		}
		
		//------------------------------
		public void LoadInstruction(ScriptInstruction instruction)
		{
			current_instruction_state.instruction			= instruction;
			current_instruction_state.loops					= 0;
			current_instruction_state.elapsed_time			= 0;
		}
		
		//------------------------------
		public void LoadCurrentInstruction()
		{			
			// Running off the end stops the script just as Exit does.
			if(current_instruction < script.instructions.Count)
			{
				ScriptInstruction si;
				si = script.instructions[current_instruction];
				LoadInstruction(si);
				return;
			}
			
			current_instruction = -1;
		}

		//------------------------------
		public void NextInstruction()
		{
			current_instruction++;
			LoadCurrentInstruction();
		}

		//------------------------------
		public void DoTriggerEvents(string trigger_name)
		{
			int                     iv;
			object[]				args;
			ScriptInstruction       instruction;
			eScriptReturnCode       rcode;
			uint 					elapsed_time;
			ScriptInstructionState	state = new ScriptInstructionState();
			MethodInfo				mi;
			
			if (script == null)
				return;
			
			args = new object[3];
			// Every trigger event whose name matches runs, in list order.
			for (iv=0; iv<script.trigger_events.Count; iv++)
			{
				if (script.trigger_events[iv].trigger_name.Equals(trigger_name))
				{
					instruction	= script.trigger_events[iv].instruction;
					mi		= instruction.method_info;
					if (mi == null)
					{
						// The method is resolved once and cached on the instruction, as Loop does.
						mi				= type.GetMethod( instruction.method );
						instruction.method_info = mi;
					}
					if(mi != null)
					{
						// Each trigger runs once with fresh state and zero elapsed time, so
						// wait-style instructions see loops 0 and elapsed 0.
						state.elapsed_time	= 0;
						state.instruction	= instruction;
						state.loops			= 0;
						elapsed_time		= 0;
						args[0]				= state;
						args[1]				= elapsed_time;
						args[2]				= state.instruction.args;
						// The return code is not acted on and only side effects remain, e.g. mgoto
						// still moves current_instruction.
						rcode				= (eScriptReturnCode)mi.Invoke(this, args);
					}
				}
			}
		}
		
		//------------------------------
		public void Loop(uint time_delta)
		{
			uint 					elapsed_time;
			bool					breakloop;
			int						ni;             		// Number of instructions processed
			MethodInfo				mi;
			eScriptReturnCode		rcode;
			
			// Accumulate what time has past
			elapsed_time	=  time_delta;
			ni				= 0;
			
			// Accumulate Script Engine State
			this.elapsed_time	+= time_delta;
			this.loops++;
			
			// Preloop
			PreLoop(time_delta);
			
			// Do we have a script?
			if(script == null || current_instruction < 0)
			{
				// PostLoop still runs when there is nothing to execute, just as PreLoop did.
				PostLoop(time_delta);
				return;
			}
			
			// Loop until we hit a wait or exit script
			breakloop = false;
			// The loop ends on Wait, at script end or after 100 instructions, so a jump cycle with
			// no wait pauses after 100 steps and resumes at the same instruction on the next call.
			while(!breakloop)
			{
				// An instruction whose method cannot be found counts as NextInstruction, so
				// unknown names are skipped.
				rcode = eScriptReturnCode.NextInstruction;
				
				// Try to find the method
				mi = current_instruction_state.instruction.method_info;
				if (mi == null)
				{
					mi				= type.GetMethod( current_instruction_state.instruction.method );
					current_instruction_state.instruction.method_info = mi;
				}
				if(mi != null)
				{
					// Accumulate local and global elapsed time
					current_instruction_state.elapsed_time += elapsed_time;
					
					args[0] = current_instruction_state;
					args[1] = elapsed_time;
					args[2]	= current_instruction_state.instruction.args;
					
					// Call the method
					rcode = (eScriptReturnCode)mi.Invoke(this, args);
					
					// Accumulate loop state
					current_instruction_state.loops=current_instruction_state.loops+1;
				}
				
				// Looked through too many instructions consider it a temp break 
				ni++;
				
				// Handle the return code from the instruciton
				switch( rcode )
				{
					// Exiting script
					case eScriptReturnCode.Exit:
						// Unload the instruction set
						elapsed_time			= 0;
						// Clearing current_instruction ends the while loop through the check
						// below.
						current_instruction 	= -1;
						break;
					
					// Wait for specified time
					case eScriptReturnCode.Wait:
						// Reset the remaining elapsed time
						elapsed_time	= 0;
						
						// Break out
						breakloop 		= true;
						break;
					
					// Go to next instruction
					case eScriptReturnCode.NextInstruction:
						// Continue has no case: current_instruction already names the jump target,
						// which runs on the next pass without advancing. On NextInstruction
						// elapsed_time keeps its value, so the next instruction in the same call
						// also adds the full delta to its own time.
						NextInstruction();
						break;
				}	// END: switch( rcode )
				
				// No instruction for the next cycle
				if(current_instruction < 0)
					breakloop = true;
				
				// Temp break avoid stack smash
				if(ni >= MAX_INSTRUCTIONS_PER_LOOP)
					breakloop = true;
			}
			
			// Post loop
			PostLoop(time_delta);
		}

		//------------------------------
		public virtual void PreLoop(uint time_delta)
		{			
		}

		//------------------------------
		public virtual void PostLoop(uint time_delta)
		{			
		}
		
		///////////////////////////////////////////////
		//
		//	Script Instructions
		//
		///////////////////////////////////////////////
		public eScriptReturnCode exit(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
		{
			return eScriptReturnCode.Exit;
		}
		
		//------------------------------
		public eScriptReturnCode sloop(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			// Without an argument the instruction passes straight through.
			if(args.GetLength(0) < 1)
				return eScriptReturnCode.NextInstruction;
			
			uint max = Convert.ToUInt32(args[0]);
			
			// Waits until invoked max times: with max 3 it returns Wait on the calls with loops 0,
			// 1 and 2 and advances on the fourth. A max of 0 waits forever.
			if(max > 0 && instruction_state.loops >= max)
				return eScriptReturnCode.NextInstruction;
			
			return eScriptReturnCode.Wait;
		}
		
		//------------------------------
		public eScriptReturnCode sleep(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			// The target is read only on the first call, so later calls compare against the same
			// value.
			if(instruction_state.loops == 0)
			{
				if(args.GetLength(0) < 1)
					return eScriptReturnCode.NextInstruction;
	
				// Set the wakeup time
				sleep_wake_time = Convert.ToUInt32(args[0]);
			}

			// Wakes once the instruction's accumulated time reaches the target, e.g. sleep 100 at
			// 40 per frame wakes on the third call at 120. A target of 0 never wakes.
			if(sleep_wake_time > 0 && instruction_state.elapsed_time >= sleep_wake_time)
			{
				uint rest;
				// rest is the overshoot past the wake time (20 in that example), and elapsed_time
				// is cut by it, from 40 to 20.
				rest = (current_instruction_state.elapsed_time - sleep_wake_time);
				if(rest < elapsed_time)
					elapsed_time -= rest;
				else
					elapsed_time  = 0;
				return eScriptReturnCode.NextInstruction;
			}
			
			return eScriptReturnCode.Wait;
		}
		
		//------------------------------
		public eScriptReturnCode sleep_rand(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			if(instruction_state.loops == 0)
			{
				if(args.GetLength(0) < 2)
					return eScriptReturnCode.NextInstruction;

				// Set the wakeup time
				sleep_wake_time = (uint)Engine.random.Rand( Convert.ToInt32(args[0]), Convert.ToInt32(args[1]) );
			}

			if(sleep_wake_time > 0 && instruction_state.elapsed_time >= sleep_wake_time)
			{
				uint rest;
				rest = (current_instruction_state.elapsed_time - sleep_wake_time);
				if(rest < elapsed_time)
					elapsed_time -= rest;
				else
					elapsed_time  = 0;
				return eScriptReturnCode.NextInstruction;
			}
			
			return eScriptReturnCode.Wait;
		}
		
		//------------------------------
		public eScriptReturnCode label(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			// Marks a jump target for FindLabel and does nothing when run.
			return eScriptReturnCode.NextInstruction;
		}
	
		//------------------------------
		public eScriptReturnCode igoto(string label)
		{	
			int index;
			
			// A numeric argument is used directly as an instruction index; anything else is looked
			// up as a label, and an unknown label just moves on.
			if( !Int32.TryParse(label, out index) )
			{
				// Instruction is not an int
				index		= script.FindLabel(label);
			
				// Failed to find the label
				if(index < 0)
					return eScriptReturnCode.NextInstruction;
			}
			current_instruction		= index;
		
			LoadCurrentInstruction();
			
			// Continue keeps Loop from advancing past the target that was just loaded.
			return eScriptReturnCode.Continue;			
		}
		
		//------------------------------
		public eScriptReturnCode mgoto(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			if(args.GetLength(0) < 1)
				return eScriptReturnCode.NextInstruction;
			
			return igoto(args[0]);
		}
		
		//------------------------------
		// goto_rand 0 <inclusive> label for each arg
		//------------------------------
		public eScriptReturnCode goto_rand(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			int chosen;
			
			if(args.GetLength(0) < 1)
				return eScriptReturnCode.NextInstruction;
			
			// A single argument jumps without drawing a random number.
			if(args.GetLength(0) < 2)
				return igoto(args[0]);
			
			chosen = Engine.random.Rand(0, args.GetLength(0));
			
			return igoto(args[chosen]);
		}
		
		//------------------------------
		public eScriptReturnCode mdo(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			int				count;
			LoopInfo		loop_info;
			
			if(args.GetLength(0) < 1)
				return eScriptReturnCode.NextInstruction;
			
			count = Convert.ToInt32(args[0]);
			
			// Create the new loop info
			loop_info = new LoopInfo();
			loop_info.count					= count;
			// The loop body starts right after this instruction, and mloop jumps back there.
			loop_info.return_instruction	= current_instruction + 1;
			
			// Add it the loop stack
			loop_infos.Add(loop_info);
			
			return eScriptReturnCode.NextInstruction;
		}
		
		//------------------------------
		// do_rand <int> <inclusive> <int> <exclusive>
		//------------------------------
		public eScriptReturnCode do_rand(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			int				small;
			int				large;
			int				count;
			LoopInfo		loop_info;
			
			if(args.GetLength(0) < 2)
				return eScriptReturnCode.NextInstruction;
			
			small	= Convert.ToInt32(args[0]);
			large	= Convert.ToInt32(args[1]);
			count	= Engine.random.Rand(small, large);
			
			// Create the new loop info
			loop_info = new LoopInfo();
			loop_info.count					= count;
			loop_info.return_instruction	= current_instruction + 1;
			
			// Add it the loop stack
			loop_infos.Add(loop_info);

			return eScriptReturnCode.NextInstruction;
		}

		//------------------------------
		public eScriptReturnCode mloop(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{			
			LoopInfo loop_info;
			if(loop_infos.Count <= 0)
				return eScriptReturnCode.NextInstruction;
			
			// Grab the end of the list
			loop_info = loop_infos[loop_infos.Count-1];
			if(loop_info == null)
				return eScriptReturnCode.NextInstruction;

			// Decrement the counter
			loop_info.count--;
			
			// Nothing to do
			if(loop_info.count <= 0)
			{
				// Popping the finished loop exposes the enclosing one for nested mdo/mloop.
				loop_infos.Remove(loop_info);
				return eScriptReturnCode.NextInstruction;
			}
			
			// Go back to the top of the loop
			current_instruction = loop_info.return_instruction;
			LoadCurrentInstruction();
			
			return eScriptReturnCode.Continue;
		}
	}
}
