/*
 * Groups the named render lists and light groups drawn together as one layer, along with its
 * camera, post-effect settings, palette and named clear colors. Add routes render objects to every
 * list whose property filter accepts them, and routes lights to a group created on first use of
 * its name. Clear and Purge forward to every list and group and reset the clear colors to a zeroed
 * default.
 */
using System.Collections.Generic;
using aldeTor.GameObjects;
using aldeTor.Mathematics;
using aldeTor.Shader;
using aldeTor.Assets;

namespace aldeTor.Render
{
	public class RenderOptions_Deferred2d
	{
		/// <summary>
		/// Divisor applied to each ambient light's color before it is summed into the light clear
		/// color.
		/// </summary>
		public float lightscale ;
		public string normals_rendertarget ;
		public string normals_surface ;
		
		public RenderOptions_Deferred2d ()
		{
			lightscale = 4 ;
		}
	}
	
	public class RenderLayer
	{
		public string name ;
		public OrthoCameraObject ortho_cam ;
		public ProjCameraObject proj_cam ;
		/// <summary>
		/// Points at ortho_cam or proj_cam; only the constructor and SetCamera assign it.
		/// </summary>
		public CameraObject camera { get ; private set ; }
		public Dictionary<string, RenderList> render_lists ;
		public Dictionary<string, LightGroup> light_groups ;
		public PostFxSettings postfx_settings ;
		public TextureAsset pallete ;
		public RenderOptions_Deferred2d deferred2d_options ;
		
		public Dictionary<string, Vec4> clear_colors ;
		
		public RenderLayer ()
		{
			name = "render_layer" ;
			render_lists = new Dictionary<string, RenderList>() ;
			postfx_settings = new PostFxSettings () ;
			light_groups = new Dictionary<string, LightGroup>() ;
			ortho_cam = new OrthoCameraObject () ;
			proj_cam = new ProjCameraObject () ;
			camera = ortho_cam ;
			deferred2d_options = new RenderOptions_Deferred2d () ;
			
			clear_colors = new Dictionary<string, Vec4> () ;
			clear_colors["default"] = new Vec4 () ;
		}
		
		private void ResetClearColors ()
		{
			// The default entry's Vec4 instance is kept and zeroed rather than replaced, so
			// references returned earlier by GetClearColor stay live. Every other name is dropped.
			Vec4 default_clear_color = clear_colors["default"] ;
			clear_colors.Clear () ;
			clear_colors["default"] = default_clear_color ;
			default_clear_color = null ;
			clear_colors["default"].Set (0.0f, 0.0f, 0.0f, 0.0f) ;
		}
		
		public void Clear ()
		{
			foreach (KeyValuePair<string, RenderList> entry in render_lists)
				entry.Value.Clear () ;
			foreach (KeyValuePair<string, LightGroup> entry in light_groups)
				entry.Value.Clear () ;
			ResetClearColors () ;
		}

		public void Purge ()
		{
			foreach (KeyValuePair<string, RenderList> entry in render_lists)
				entry.Value.Purge () ;
			foreach (KeyValuePair<string, LightGroup> entry in light_groups)
				entry.Value.Purge () ;
			ResetClearColors () ;
		}
		
		public void Add (RenderObject render_object)
		{
			// The matching list names are computed once per object and stored on it. Later adds
			// reuse them, so each stored name must still be a key in render_lists or the indexer
			// throws.
			if (render_object.render_lists == null)
			{
				render_object.render_lists = new List<string>() ;
				foreach (KeyValuePair<string,RenderList> render_list in render_lists)
				{
					if (render_list.Value.CheckRenderProperties (render_object.render_properties))
						render_object.render_lists.Add (render_list.Key) ;
				}
			}
			
			foreach (string render_listname in render_object.render_lists)
				render_lists[render_listname].Add (render_object) ;
		}
		
		public void Add (LightObject light_object)
		{
			LightGroup light_group = null ;
			if (light_groups.TryGetValue(light_object.light_group, out light_group) == false)
			{
				light_group = new LightGroup () ;
				light_group.name = light_object.light_group ;
				light_groups[light_group.name] = light_group ;
			}
			light_group.Add (light_object) ;
		}
		
		public void SetCamera (aldeTor.GameObjects.CameraObject camera_object)
		{
			// Calls the given camera's Copy with the layer's own camera of the same type, which
			// then becomes active. Any other camera type leaves the active camera unchanged.
			if (camera_object is OrthoCameraObject)
			{
				camera_object.Copy (ortho_cam) ;
				camera = ortho_cam ;
			}
			else if (camera_object is ProjCameraObject)
			{
				camera_object.Copy (proj_cam) ;
				camera = proj_cam ;
			}
		}

		public void SetPostFxSettings (PostFxSettings src)
		{
			postfx_settings.Set (src) ;
		}
		
		public void SetPallete (TextureAsset pallete)
		{
			this.pallete = pallete ;
		}
		
		public void SetClearColor (string name, Vec4 rgba)
		{
			Vec4 clear_color = null ;
			if (clear_colors.TryGetValue (name, out clear_color) == false)
				clear_colors[name] = new Vec4 () ;
				
			clear_color = clear_colors[name] ;
			if (clear_color != null)
				clear_color.Set (rgba) ;
		}

		public Vec4 GetClearColor (string name)
		{
			Vec4 clear_color = null ;
			// Unknown names fall back to the "default" entry. The stored instance is returned, so
			// changing it changes the layer's color.
			if (clear_colors.TryGetValue (name, out clear_color) == false)
				clear_colors.TryGetValue ("default", out clear_color) ;
				
			return clear_color ;
		}
	}
}
