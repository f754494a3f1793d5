/*
 * Adds render commands to GameScriptEngine, each taking the instruction state, the elapsed time by
 * reference and a string argument list, and each returning eScriptReturnCode.NextInstruction.
 * Every command except deffered2d_palletized_loop converts its strings and forwards them to one
 * Engine.render call. With too few arguments, a command returns without touching the renderer,
 * except clear_colorbuffer, which clears to zeros instead. deffered2d_palletized_loop ignores its
 * arguments and runs a fixed sequence: main geometry into the normals target, lights into the
 * lightbuffer, a composite pass to the framebuffer, then the ui and debug layers.
 */
using System;
using Sce.PlayStation.Core;
using aldeTor;
using aldeTor.Render;


namespace aldeTor.Scripting
{
	public class RenderScriptEngine : GameScriptEngine
	{
		/// <summary>
		/// The target names drawn by the composite step of deffered2d_palletized_loop.
		/// </summary>
		protected string[] rndrtgts_lights = { "lightbuffer", "lights" };

		public eScriptReturnCode set_rendertarget(	ScriptInstructionState instruction_state,
														ref	uint elapsed_time,
														string[] args)
		{
			string  rndrtrg;
			string[] rndrtrgs = null;
			int rndrtrg_cnt = args.GetLength(0);
			int i;
			
			// An empty list does nothing. Otherwise args[0] names the target and any further args
			// become the extra list: {"normals","normals"} passes "normals" plus {"normals"}, and
			// a single argument passes null as the list.
			if(rndrtrg_cnt < 1) return eScriptReturnCode.NextInstruction;
			
			rndrtrg = args[0];
			rndrtrg_cnt--;
			
			if (rndrtrg_cnt > 0) {
				rndrtrgs = new string[rndrtrg_cnt];
				for (i = 0; i < rndrtrg_cnt; i++) {
					rndrtrgs[i] = args[i+1];
				}
			}
			
			Engine.render.SetRenderTarget(rndrtrg, rndrtrgs);

			return eScriptReturnCode.NextInstruction;
		}

		/// <summary>
		/// The extra list passed along with the normals target in deffered2d_palletized_loop.
		/// </summary>
		protected string[] nrmls = { "normals" };

		public eScriptReturnCode set_shader(		ScriptInstructionState instruction_state,
														ref	uint elapsed_time,
														string[] args)
		{
			if(args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;
			Engine.render.SetShader(args[0]);
			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode set_renderlayer(	ScriptInstructionState instruction_state,
														ref	uint elapsed_time,
														string[] args)
		{
			if(args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;
			Engine.render.SetRenderLayer(args[0]);
			return eScriptReturnCode.NextInstruction;
		}
		
		public eScriptReturnCode set_blendmode(	ScriptInstructionState instruction_state,
														ref	uint elapsed_time,
														string[] args)
		{
			if(args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;
			// Enum.Parse matches a BlendMode name case-sensitively and throws ArgumentException on
			// an unknown name, so a bad script value raises an exception rather than skipping the
			// instruction.
			Engine.render.SetBlendMode((BlendMode)Enum.Parse(typeof(BlendMode), args[0]));
			return eScriptReturnCode.NextInstruction;
		}
		
		public eScriptReturnCode draw_renderlist(	ScriptInstructionState instruction_state,
														ref	uint elapsed_time,
														string[] args)
		{
			if(args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;
			Engine.render.DrawRenderList(args[0]);
			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode draw_lightgroup(	ScriptInstructionState instruction_state,
														ref	uint elapsed_time,
														string[] args)
		{
			if(args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;
			Engine.render.DrawLightGroup(args[0]);
			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode draw_rendertargets(ScriptInstructionState instruction_state,
														ref	uint elapsed_time,
														string[] args)
		{
			if(args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;
			// The whole args array, not just args[0], is passed on as the list of targets to draw.
			Engine.render.DrawRenderTargets(args);
			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode clear_colorbuffer(	ScriptInstructionState instruction_state,
																ref	uint elapsed_time,
																string[] args)
		{
			// Fewer than four values clears to (0,0,0,0). Otherwise each string goes through
			// Convert.ToSingle, which uses the current culture and throws FormatException on text
			// it cannot parse.
			if(args.GetLength(0) < 4) {
				Engine.render.ClearColorBuffer(0.0f, 0.0f, 0.0f, 0.0f);
			} else {
				Engine.render.ClearColorBuffer(
					Convert.ToSingle(args[0]),
					Convert.ToSingle(args[1]),
					Convert.ToSingle(args[2]),
					Convert.ToSingle(args[3]));
			}

			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode depthmode(ScriptInstructionState instruction_state,
													ref	uint elapsed_time,
													string[] args)
		{
			if(args.GetLength(0) < 2) return eScriptReturnCode.NextInstruction;
			// Takes a DepthTestMode name and a boolean; Convert.ToBoolean accepts true/false in
			// any letter case and throws FormatException on other text.
			Engine.render.SetDepthMode((DepthTestMode)Enum.Parse(typeof(DepthTestMode), args[0]), Convert.ToBoolean(args[1]));
			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode deffered2d_palletized_loop(	ScriptInstructionState instruction_state,
																		ref	uint elapsed_time,
																		string[] args)
		{
			// Geometry pass: the normals target, with nrmls as its extra list, is cleared, then
			// the main layer of the main render list is drawn with depth testing on.
			Engine.render.SetRenderTarget ("normals", nrmls);
			Engine.render.SetDepthMode(DepthTestMode.GreaterThan, true);
			Engine.render.ClearColorBuffer(0.5f, 0.5f, 1.0f, 1.0f);
			Engine.render.SetShader("model4");
			Engine.render.SetBlendMode(BlendMode.None);
			Engine.render.SetRenderLayer("main");
			Engine.render.DrawRenderList("main");
			// Depth testing is switched off here, so the light, composite, ui and debug draws
			// below all run with DepthTestMode.None.
			Engine.render.SetDepthMode(DepthTestMode.None, false);

			// The default light group is drawn into the lightbuffer; the framebuffer pass then
			// draws the targets named in rndrtgts_lights with the post0 shader.
			Engine.render.SetRenderTarget("lightbuffer", null);
			Engine.render.DrawLightGroup("default");

			Engine.render.SetRenderTarget("framebuffer", null);
			Engine.render.SetShader("post0");
			Engine.render.DrawRenderTargets(rndrtgts_lights);

			// The ui and debug layers of the main list are drawn last with model0, on the
			// framebuffer after the composite.
			Engine.render.SetShader("model0");
			Engine.render.SetRenderLayer("ui");
			Engine.render.DrawRenderList("main");
			Engine.render.SetRenderLayer("debug");
			Engine.render.DrawRenderList("main");

			return eScriptReturnCode.NextInstruction;
		}

		protected string[] diff = { "diffuse" };
		
	}
}
