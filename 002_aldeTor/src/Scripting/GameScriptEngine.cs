using System;
using aldeTor.GameObjects;
using aldeTor.Scenes;

namespace aldeTor.Scripting
{
	/// <summary>
	/// The script engine a script gets when it names none, and the base of the game's engines. It
	/// knows the ScriptObject that runs it and the object that ScriptObject belongs to, and adds
	/// the trigger instructions that scene scripts are made of.
	/// </summary>
	public class GameScriptEngine : ScriptEngine
	{
		public ScriptObject		script_object;
		public GameObject		parent_object;

		//------------------------------
		// set_trigger <name>[,<name>...]
		//------------------------------
		public eScriptReturnCode set_trigger(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			foreach (string name in args)
				Engine.triggers.SetTrigger(name);
			return eScriptReturnCode.NextInstruction;
		}

		//------------------------------
		// clear_trigger <name>[,<name>...]
		//------------------------------
		public eScriptReturnCode clear_trigger(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			foreach (string name in args)
				Engine.triggers.ClearTrigger(name);
			return eScriptReturnCode.NextInstruction;
		}

		//------------------------------
		// wait_trigger <name>: waits until the trigger is on
		//------------------------------
		public eScriptReturnCode wait_trigger(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			// CheckTrigger does not lower-case, while SetTrigger does.
			if (Engine.triggers.CheckTrigger(args[0].ToLower()))
				return eScriptReturnCode.NextInstruction;
			return eScriptReturnCode.Wait;
		}

		//------------------------------
		// attach <actor>: the object the script belongs to follows the scene actor of that name,
		// waiting until there is one
		//------------------------------
		public eScriptReturnCode attach(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			GameObject target = null;
			if (parent_object == null || !Scene.FindSceneActor(args[0], ref target))
				return eScriptReturnCode.Wait;
			AttachmentObject attachment = null;
			parent_object.CreateKid(ref attachment);
			attachment.target_id = target.id;
			return eScriptReturnCode.NextInstruction;
		}

		//------------------------------
		// kill: removes the actor the script belongs to; an actor that is a script itself sits
		// right under its scene or group, and then the script object is that actor.
		//------------------------------
		public eScriptReturnCode kill(ScriptInstructionState instruction_state , ref uint elapsed_time, string[] args)
		{
			GameObject actor = parent_object;
			if (actor == null || actor is SceneObject || actor is GroupObject)
				actor = script_object;
			if (actor != null)
				actor.Kill();
			return eScriptReturnCode.Exit;
		}
	}
}
