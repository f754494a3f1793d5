// APIs
using System.Collections.Generic;
using System.Collections.Concurrent;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Imaging;

using aldeTor.Assets;
using aldeTor.GameObjects;

namespace aldeTor.Render
{
	/// <summary>
	/// State container for objects during a frame.  Render code will draw the game assets using the information from
	/// this container.
	/// </summary>
	public class RenderFrame
	{
		public RenderFrameState state;
		public uint id;
		/// <summary>
		/// Shared across all frames, so ids are unique only within one process. The increment is
		/// not synchronized, so AssignId must not run from two threads at once.
		/// </summary>
		public static uint next_id;
		
		// contains a list for each named layer
		public Dictionary<string, RenderLayer> render_layers;
		
		/// <summary>
		/// Initialize a new render frame;
		/// </summary>
		public RenderFrame(){
			// Starts empty. Every Add and Set call below silently drops its object unless a layer
			// with that name is added to this dictionary first.
			render_layers = new Dictionary<string, RenderLayer>();
		}
		
		/// <summary>
		/// Takes the current counter value and then advances it. The first frame gets 0, and the
		/// counter wraps to 0 after uint.MaxValue.
		/// </summary>
		public void AssignId(){
			id = next_id;
			next_id++;
		}
		
		/// <summary>
		/// Clear this render frame.  Does not destroy the objects in the frame
		/// </summary>
		public void Clear(){
			// Empties each layer's per-frame lists but keeps the layers themselves, so the named
			// layers survive for reuse by the next frame.
			foreach (KeyValuePair<string, RenderLayer> entry in render_layers){
				entry.Value.Clear();
			}
			state = RenderFrameState.Idle;
		}
		
		/// <summary>
		/// Destroy the objects in the render frame
		/// </summary>
		public void Purge(){
			foreach (KeyValuePair<string, RenderLayer> entry in render_layers){
				entry.Value.Purge();
			}
			state = RenderFrameState.Idle;
		}
		
		/// <summary>
		/// Adds an object to the render frame
		/// </summary>
		public void Add(GameObject obj){
			// Dead objects are skipped before type dispatch, so no layer ever receives one.
			if (obj.dead){
				return;
			}
			
			// Order matters only if a type derives from more than one of these bases; the first
			// matching branch wins. Other GameObject types are ignored.
			if (obj is RenderObject){
				Add((RenderObject)obj);
			}
			else if (obj is LightObject){
				Add((LightObject)obj);
			}
			else if (obj is CameraObject){
				SetCamera((CameraObject)obj);
			}
			else if (obj is PostFxObject){
				SetPostFxSettings((PostFxObject)obj);
			}
			else if (obj is ClearColorObject){
				SetClearColor((ClearColorObject)obj);
			}
		}
		
		/// <summary>
		/// Adds a render object to the render frame
		/// </summary>
		public void Add(RenderObject render_object){
			if (render_object.hide){
				return;
			}
			RenderLayer the_render_layer = null;
			// An unknown layer name drops the object without error.
			if (!render_layers.TryGetValue(render_object.render_layer, out the_render_layer)){
				return;
			}
			the_render_layer.Add(render_object);
			
			// if this is a render object with a palette, make sure the palette is loaded in the render layer.
			if (render_object is SpriteObject){
				// Loads the palette only when the sheet names a nonzero palette that differs from
				// the layer's current one. Id 0 means no palette, and a null layer palette always
				// triggers a load.
				if ((((SpriteObject)render_object).spritesheet_asset != null) &&
					(((SpriteObject)render_object).spritesheet_asset.pallete_id != 0) &&
					((the_render_layer.pallete == null) || (((SpriteObject)render_object).spritesheet_asset.pallete_id != the_render_layer.pallete.id))){
					Asset.Find<TextureAsset>(((SpriteObject)render_object).spritesheet_asset.pallete_id, ref the_render_layer.pallete);
					// This early return only skips the tile map branch, which cannot apply to a
					// sprite. Both branches end the method anyway.
					return;
				}
			}
			else if (render_object is TileMapObject){
				// Same rule as for sprites: a nonzero palette id that differs from, or is missing
				// in, the layer causes a reload into the layer's palette field.
				if (((TileMapObject)render_object).spritesheet_asset != null && ((TileMapObject)render_object).spritesheet_asset.pallete_id != 0){
					if ((the_render_layer.pallete == null) || (((TileMapObject)render_object).spritesheet_asset.pallete_id != the_render_layer.pallete.id)){
						Asset.Find<TextureAsset>(((TileMapObject)render_object).spritesheet_asset.pallete_id, ref the_render_layer.pallete);
					}
				}
			}
		}
		
		/// <summary>
		/// Adds a light object to the render frame
		/// </summary>
		public void Add(LightObject light_object){
			if (light_object.off){
				return;
			}
			RenderLayer the_render_layer = null;
			if (!render_layers.TryGetValue(light_object.render_layer, out the_render_layer)){
				return;
			}
			the_render_layer.Add(light_object);
		}
		
		/// <summary>
		/// Sets the camera object for the render frame
		/// </summary>
		public void SetCamera(CameraObject camera_object){
			RenderLayer the_render_layer = null;
			if (!render_layers.TryGetValue(camera_object.render_layer, out the_render_layer)){
				return;
			}
			the_render_layer.SetCamera(camera_object);
		}
		
		public CameraObject GetCamera(string layer){
			RenderLayer the_render_layer = null;
			if (!render_layers.TryGetValue(layer, out the_render_layer)){
				return null;
			}
			return the_render_layer.camera;
		}
		
		public void SetPostFxSettings(PostFxObject pobj){
			RenderLayer the_render_layer = null;
			if (!render_layers.TryGetValue(pobj.render_layer, out the_render_layer)){
				return;
			}
			the_render_layer.SetPostFxSettings(pobj.settings);
		}
		
		public void SetPallete(string render_layer, TextureAsset pallete){
			RenderLayer the_render_layer = null;
			if (!render_layers.TryGetValue(render_layer, out the_render_layer)){
				return;
			}
			the_render_layer.SetPallete(pallete);
		}
		
		public void SetClearColor(ClearColorObject ccobj){
			RenderLayer the_render_layer = null;
			if (!render_layers.TryGetValue(ccobj.render_layer, out the_render_layer)){
				return;
			}
			// current_color indexes the object's palette array and must be within its bounds.
			the_render_layer.SetClearColor(ccobj.render_use, ccobj.palette[ccobj.current_color]);
		}
	}
}
