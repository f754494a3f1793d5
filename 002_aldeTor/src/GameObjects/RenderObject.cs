using System.Collections.Generic;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Render;

namespace aldeTor.GameObjects
{
	/** A renderable object base class.
	  *
	  * center: Vec3 defines the center of object for depth-ordered rendering (so faces should be near center).
	  * cull_radius: float (in world units) of object for culling from camera frustum; a sphere will be used
	  *              to test against the frustum, so this should be, strictly speaking, a radius from center to
	  *              any vertex that will be rendered.
	  *              Optimization hint: use the smallest value that won't create visible artifacts.
	  *              Smaller number will mean faster offscreen testing.
	  * render_layer: name of render layer, must match a layer defined in
	  *               Asset RenderSettings.
	  * object_matrix: cache for the model-view-proj matrix for this content.
	  * render_properties: per-model ASSET render settings.
	  * static_position: tell the render thread to not look for dirty pivot/position values.
	  */
	
	public class RenderObject : TransformObject
	{
		/// <summary>
		/// cull_radius starts at 0 until a subclass sets it, for example from a sprite sheet.
		/// </summary>
		public RenderObject()
		{
			this.center = new Vec3(0.0f);
			this.pivot = new Vec3(0.0f);
			this.render_layer = "main";
			this.light_group = "default";
			this.object_matrix = new Mat4x4();
			this.render_properties = new aldeTor.Render.RenderProperties();
		}
		
		/* public members -- game state */
		public Vec3 center;
		
		public Vec3 pivot;
		public float cull_radius;
		
		public Mat4x4 object_matrix;
		
		public string render_layer;
		public string light_group;
		
		public bool hide;
		
		public RenderProperties render_properties;
		
		/* render list pointers */
		/** name of render lists -- multipass rendering */
		public List<string> render_lists;
		
		/* render optimizations */
		/* if a rendered model has a non-moving position in the world this is more optimum
		 * so we can skip rerendering the object.
		 */
		public bool static_position;
		
		/* public: RenderObject Interface */
		public override void Dispose()
		{
			base.Dispose();
		}
		/**
		 * Interface to compute the renderobject's center and object to world space mat.
		 * Sometimes changes to the parent object don't require running the object's complete
		 * loop, like for bone animations with not bone position feedback.
		 * In that case you can call this method directly to get the latest off the shelf results.
		 * Otherwise the loop method will call this at the appropriate time.
		 */
		public void UpdateObjMatrix()
		{
			// Built from this object's mat and its non-render transform kids, then the pivot is
			// moved into world space to give center.
			this.BuildTransform(ref this.object_matrix);
			
			/* update the center of the object */
			this.object_matrix.Mult(this.pivot, ref this.center);
		}
		
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			//optimum: If we are an object that doesn't change position:
			if( (this.updates != 1) && (this.static_position == true))
			{
				//don't recompute the values over and over again
			}
			else
			{
				this.UpdateObjMatrix();
			}
			
			// Queued even when hide is true; hide is left to the renderer.
			Engine.render.render_queue.Add(this);
		}
	}
	/* end RenderObject */
	
}
