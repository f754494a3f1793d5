/*
 * A set of flags describing what a renderable needs from the renderer.
 */
namespace aldeTor.Render
{
	public class RenderProperties
	{
		public bool blend;
		public bool light3d;
		public bool light2d;
		public bool shadow_cast;
		public bool shadow_recieve;
		public bool texture0;
		public bool normalmap;
		public bool specmap;
		public bool vert_colors;
		public bool normals;
		public bool tangents;
		public bool skeleton_anim;

		public RenderProperties()
		{
		}

		public RenderProperties Clone()
		{
			// Every field is a bool, so the memberwise copy is fully independent of the source.
			return (RenderProperties)this.MemberwiseClone();
		}

		public void Set(RenderProperties src)
		{
			// Only shadow_cast is copied; every other flag keeps its current value.
			shadow_cast = src.shadow_cast;
		}
	}
}
