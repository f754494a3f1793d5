/*
 * Holds post-processing settings, advances them by the frame time on each Loop and queues itself
 * for the renderer.
 */
using aldeTor.Shader;

namespace aldeTor.GameObjects
{
	public class PostFxObject : GameObject
	{
		public string render_layer;
		public PostFxSettings settings;

		public PostFxObject()
			: base()
		{
			settings = new PostFxSettings();
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			settings.Loop(time_delta);

			Engine.render.render_queue.Add(this);
		}
	}
}
