using System.Collections.Generic;
using aldeTor;
using aldeTor.Mathematics;


namespace aldeTor.GameObjects
{
	/**
	 * Clears color on a render layer.  This must be drawn before scene render
	 * layers.  The actual color is changed by a script property, which takes a text color key.
	 * The ClearColorObject contains a palette of ClearColors, and the script can change which
	 * clear color is shown in the background.
	 */
	public class ClearColorObject : GameObject
	{
		/** name of render layer to clear.  e.g 'main' */
		public string render_layer;
		
		/** use of render layer; e.g. 'default' -- for now there's only one use of each render
		  * layer at any given time. */
		public string render_use;
		
		public Dictionary<string, Vec4> palette;
		public string current_color;
		
		/// <summary>
		/// "black" is always in the palette, so the default current_color resolves; its Vec4 keeps
		/// its default values.
		/// </summary>
		public ClearColorObject()
		{
			this.render_layer = "main";
			this.render_use = "default";
			this.palette = new Dictionary<string, Vec4>();
			this.palette["black"] = new Vec4();
			this.current_color = "black";
		}
		
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			// Queued every frame; this must loop before the scene's render objects so the clear
			// happens first.
			Engine.render.render_queue.Add(this);
		}
	}
}
