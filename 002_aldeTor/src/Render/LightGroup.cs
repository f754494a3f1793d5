/*
 * Collects the lights submitted to one light group each frame and draws them as additive passes
 * into the current target. Add fills pooled LightGroupNode entries from LightObjects. Render then
 * moves them into camera space, culls them and runs hw_render, which clears to the summed ambient
 * color and adds point, spot and directional lights in separate passes. Shadow-casting point and
 * spot lights each rebuild a shared shadowmap from the first shadow-casting tilemap in the layer's
 * "main" render list before they draw.
 */
using System.Collections.Generic;
using aldeTor.Mathematics;
using aldeTor.GameObjects;

namespace aldeTor.Render
{
	public class LightGroup
	{
		public string name ;
		/// <summary>
		/// Pool of nodes. Entries past active_nodes are left from earlier frames so Add can reuse
		/// them without allocating.
		/// </summary>
		public List<LightGroupNode> nodes ;
		
		/// <summary>
		/// Number of nodes allocated in the pool, kept equal to nodes.Count; active_nodes does not
		/// exceed it.
		/// </summary>
		private int total_nodes ;
		private int active_nodes ;
		
		/// <summary>
		/// Scratch color for the ambient sum, allocated on the first hw_render and reused
		/// afterwards.
		/// </summary>
		private Vec3 ambient ;
		
		public LightGroup ()
		{
			name = "" ;
			nodes = new List<LightGroupNode>() ;
			total_nodes = 0 ;
			active_nodes = 0 ;
		}

		/// <summary>
		/// Only resets the active count, so allocated nodes stay for reuse next frame; Purge
		/// releases them instead.
		/// </summary>
		public void Clear ()
		{
			active_nodes = 0 ;
		}
		
		public void Purge ()
		{
			active_nodes = 0 ;
			total_nodes = 0 ;
			nodes.Clear () ;
		}
		
		/// <summary>
		/// Moves each active light into camera space (cam_pos). Only point lights are culled, using
		/// falloff_radius as the bounding radius; every other light type is left unculled here.
		/// </summary>
		public void SortAndCull (CameraObject camera)
		{
			int i ;
			LightGroupNode node ;
				
			for (i = 0 ; i < active_nodes ; i += 1)
			{
				node = nodes[i] ;
				node.culled = false ;
				
				// Floors the stored world position in place, so the node's position itself
				// changes, not only cam_pos.
				if (camera.force_int_trans)
					node.position.Floor () ;
				
				camera.view_matrix.Mult (node.position, ref node.cam_pos) ;
				if (node.type == LightGroupNodeType.Point)
					node.culled = camera.CullTest (node.cam_pos, node.falloff_radius) ;
			}
		}
		
		public void Add (LightObject light_object)
		{
			// Grows the pool by one only when every allocated node is in use; otherwise the next
			// stale node is overwritten by Setup.
			if (active_nodes >= total_nodes)
			{
				nodes.Add(new LightGroupNode()) ;
				total_nodes += 1 ;
			}
			nodes[active_nodes].Setup (light_object) ;
			active_nodes += 1 ;
		}

        public void Render(CameraObject camera)
		{
			// A null camera skips both culling and drawing.
			if (camera == null)
				return ;
			
			SortAndCull (camera) ;
			
			hw_render (camera) ;
		}
		
		private void hw_render (CameraObject camera)
		{
			int n ;
			bool any_rendered ;
			LightGroupNode node ;
			
			RenderListNode tilemap_node = null ;
			// Needs an active render layer; its lightscale divides every ambient contribution
			// below.
			RenderOptions_Deferred2d options = Engine.render.active_render_layer.deferred2d_options ;
			
			// Accumulate ambient lights and clear with the result.
			
			if (ambient == null)
				ambient = new Vec3 (0.0f) ;
			
			ambient.Set (0.0f, 0.0f, 0.0f) ;
			for (n = 0 ; n < active_nodes ; n += 1)
			{
				node = nodes[n] ;
				if (node.culled || node.type != LightGroupNodeType.Ambient)
					continue ;
				// Example: with the default lightscale of 4 and two ambient lights of 0.4 gray,
				// the sum is 2 * 0.4 * 0.25 = 0.2 per channel, which becomes the clear color.
				ambient.AddMult (node.ambient, 1.0f / options.lightscale) ;
				Engine.render.counters.lights += 1 ;
				Engine.render.counters.ambient_lights += 1 ;
			}
			
			// Clearing with the ambient sum seeds the target, so the additive passes below add
			// their light on top of it.
			Engine.render.graphics.SetClearColor (ambient.r, ambient.g, ambient.b, 1.0f) ;
			Engine.render.graphics.Clear () ;
			
			// Start accumulating the rest of the lights, but first setup additive
			// blending. Also, setup the need to replace any normals if necessary.
			if (string.IsNullOrEmpty(options.normals_rendertarget) == false)
			{
				// When a normals target is named, its surface is bound to texture slot 0 and the
				// blend adds RGB while replacing alpha. The dictionary lookup throws if the name
				// isn't in render_targets.
				int surface_index = Engine.render.render_targets[options.normals_rendertarget].GetSurfaceIndex(options.normals_surface) ;
				Engine.render.graphics.SetTexture (0, 
					Engine.render.render_targets[options.normals_rendertarget].surfaces[surface_index].PSM_Texture2D) ;
				Engine.render.SetBlendMode (BlendMode.AddRGB_ReplaceA) ;
			}
			else
			{
				Engine.render.SetBlendMode (BlendMode.Add) ;
			}
			
			// Accumulate the non-shadowcasting point lights.
			any_rendered = false ;
			Engine.render.light_batch.Clear () ;
			for (n = 0 ; n < active_nodes ; n += 1)
			{
				node = nodes[n] ;
				if (node.culled)
					continue ;
				if (node.shadcast)
					continue ;
				if (node.type != LightGroupNodeType.Point)
					continue ;
				
				// The shader and camera are set once, on the first light that passes the filters;
				// if no light qualifies, the current shader is left as it was.
				if (any_rendered == false)
				{
					Engine.render.SetShader ("light2") ;
					Engine.render.active_shader.SetCamera (camera) ;
					any_rendered = true ;
				}
				
				// Non-shadowcasting point lights share one batch and go out in the single Draw
				// call after the loop.
				Engine.render.light_batch.AddPointLight2D (node) ;
				Engine.render.counters.lights += 1 ;
				Engine.render.counters.point_lights += 1 ;
			}
			
			Engine.render.light_batch.Draw () ;
		
			// Accumulate any shadow casting point lights
			for (n = 0 ; n < Engine.render.active_render_layer.render_lists["main"].active_nodes ; n += 1)
			{
				// Keeps the first node that both casts shadows and is a tilemap. The "main" lookup
				// throws if the active layer has no such list.
				RenderListNode map_node = Engine.render.active_render_layer.render_lists["main"].nodes[n] ;
				if (map_node.render_properties.shadow_cast == false || map_node.type != RenderListNodeType.TileMap)
					continue ;
				
				tilemap_node = map_node ;
				break ;
			}
			
			// Shadow-casting point lights are drawn one at a time because shadmap_bytes and
			// shadmap_tex are shared and rebuilt for each light. When no tilemap was found, the
			// shadowmap is not rebuilt and slot 1 is not rebound before the draw.
			any_rendered = false ;
			Engine.render.light_batch.Clear () ;
			for (n = 0 ; n < active_nodes ; n += 1)
			{
				node = nodes[n] ;
				if (node.culled)
					continue ;
				if (node.shadcast == false)
					continue ;
				if (node.type != LightGroupNodeType.Point)
					continue ;
				
				if (any_rendered == false)
				{
					Engine.render.SetShader ("light3") ;
					Engine.render.active_shader.SetCamera (camera) ;
					any_rendered = true ;
				}
				
				// Build the shadowmap by casting rays from the light through
				// the tilemap and recording the distance reached per angle.
				if (tilemap_node != null)
				{
					Engine.timers.render_shadmaps.Start() ;
                    RenderListNode.BuildPointLightShadMap2d(node, tilemap_node,
                        Engine.render.shadmap_bytes);
					Engine.render.shadmap_tex.PSM_Texture2D.SetPixels (0,
						Engine.render.shadmap_bytes) ;
					Engine.render.graphics.SetTexture (1, 
						Engine.render.shadmap_tex.PSM_Texture2D) ;
					Engine.timers.render_shadmaps.Stop() ;
				}
				
				// Render the light with the provided shadowmap.
				Engine.render.light_batch.AddPointLight2D (node) ;
				Engine.render.light_batch.Draw () ;
				Engine.render.counters.lights += 1 ;
				Engine.render.counters.point_lights += 1 ;
			}
			// End accumulating shadow casting point lights
			
			// Accumulate non-shadowcasting spotlights;
			any_rendered = false ;
			Engine.render.spotlight_batch.Clear () ;
			for (n = 0 ; n < active_nodes ; n += 1)
			{
				node = nodes[n] ;
				if (node.culled)
					continue ;
				if (node.shadcast)
					continue ;
				if (node.type != LightGroupNodeType.Spot)
					continue ;
				
				if (any_rendered == false)
				{
					Engine.render.SetShader ("spotlight2") ;
					Engine.render.active_shader.SetCamera (camera) ;
					any_rendered = true ;
				}
				
				Engine.render.spotlight_batch.AddSpotLight2D (node) ;
				Engine.render.counters.lights += 1 ;
				Engine.render.counters.spot_lights += 1 ;
			}
			Engine.render.spotlight_batch.Draw () ;
			// Done accumulating non-shadowcasting spotlights
			
			// Accumulate shadowcasting spotlights
			any_rendered = false ;
			Engine.render.spotlight_batch.Clear () ;
			for (n = 0 ; n < active_nodes ; n += 1)
			{
				node = nodes[n] ;
				if (node.culled)
					continue ;
				if (node.shadcast == false)
					continue ;
				if (node.type != LightGroupNodeType.Spot)
					continue ;
				if (any_rendered == false)
				{
					Engine.render.SetShader ("spotlight3") ;
					Engine.render.active_shader.SetCamera (camera) ;
					any_rendered = true ;
				}
				
				// Build the shadowmap by casting rays from the light through
				// the tilemap and recording the distance reached per angle.
				if (tilemap_node != null)
				{
					Engine.timers.render_shadmaps.Start() ;
					// Spotlights use the same full-circle shadowmap builder as point lights.
					RenderListNode.BuildPointLightShadMap2d (node, tilemap_node, 
                        Engine.render.shadmap_bytes) ;
					Engine.render.shadmap_tex.PSM_Texture2D.SetPixels (0,
						Engine.render.shadmap_bytes) ;
					Engine.render.graphics.SetTexture (1, 
						Engine.render.shadmap_tex.PSM_Texture2D) ;
					Engine.timers.render_shadmaps.Stop() ;
				}
				
				// Render the light with the provided shadowmap.
				Engine.render.spotlight_batch.AddSpotLight2D (node) ;
				Engine.render.spotlight_batch.Draw () ;
				Engine.render.counters.lights += 1 ;
				Engine.render.counters.spot_lights += 1 ;
			}
			// Done accumulating shadowcasting spotlights
			
			any_rendered = false ;
			Engine.render.light_batch.Clear () ;
			for (n = 0 ; n < active_nodes ; n += 1)
			{
				node = nodes[n] ;
				if (node.culled)
					continue ;
				// Directional lights are drawn whether or not they cast shadows, each with its own
				// Draw call, and the dirlight0 shader is not given the camera.
				if (node.type != LightGroupNodeType.Directional)
					continue ;
				
				if (any_rendered == false)
				{
					Engine.render.SetShader ("dirlight0") ;
					any_rendered = true ;
				}
				
				Engine.render.light_batch.AddDirLight2D (camera, node) ;
				Engine.render.light_batch.Draw() ;
				Engine.render.counters.lights += 1 ;
				Engine.render.counters.dir_lights += 1 ;
			}
			
			// Blending is switched off and the clear color is reset to transparent black after
			// this, so later passes and clears don't inherit the additive mode or the ambient
			// color.
			Engine.render.SetBlendMode (BlendMode.None) ;
			
			// Set clearcolor back to black.
			Engine.render.graphics.SetClearColor (0.0f, 0.0f, 0.0f, 0.0f) ;
		}
	}
}
