/*
 * Holds the render nodes for one named pass and draws them in sorted depth order. RenderLayer
 * calls CheckRenderProperties to decide whether an object belongs, and Add copies it into a pooled
 * RenderListNode. SortAndCull moves nodes into camera space, culls sprites, sizes tilemap boxes
 * and sorts. Render then queues sprites and text in the shared sprite batch, while tilemaps draw
 * through per-object quad batches cached across frames.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using aldeTor.GameObjects;
using aldeTor.Mathematics;

namespace aldeTor.Render
{
	public class RenderList
	{
		public string name ;
		public RenderListSortOrder sortorder ;
		public List<RenderListNode> nodes ;
		public bool default_accept ;
		public Dictionary<string, bool> accept_properties ;
		public Dictionary<string, bool> reject_properties ;
		/// <summary>
		/// Allocated node count, equal to nodes.Count. active_nodes counts the nodes filled this
		/// frame; entries past it are stale but kept for reuse.
		/// </summary>
		public int total_nodes ;
		public int active_nodes ;
		
		private RenderListNodeComparer comparer ;
		
		public RenderList ()
		{
			name = "render_list" ;
			nodes = new List<RenderListNode> () ;
			sortorder = RenderListSortOrder.GreaterZ ;
			accept_properties = new Dictionary<string, bool> () ;
			reject_properties = new Dictionary<string, bool> () ;
			total_nodes = 0 ;
			active_nodes = 0 ;
			sortorder = RenderListSortOrder.GreaterZ ;
		}
		
		/// <summary>
		/// Reads named public bool fields of RenderProperties by reflection and skips names that
		/// aren't bool fields. A matching reject entry wins first, then a matching accept entry,
		/// else default_accept. Example: reject {shadow_cast: true} excludes a shadow caster even
		/// if an accept entry also matches.
		/// </summary>
		public bool CheckRenderProperties (RenderProperties rp)
		{
			bool val ;
			FieldInfo field ;
			Type rp_type = typeof(RenderProperties) ;
			
			foreach (KeyValuePair<string, bool> entry in reject_properties)
			{
				field = rp_type.GetField (entry.Key) ;
				
				if (field == null || field.FieldType != typeof(bool))
					continue ;
				
				val = (bool)field.GetValue(rp) ;
				if (val == entry.Value)
					return false ;
			}
			
			foreach (KeyValuePair<string, bool> entry in accept_properties)
			{
				field = rp_type.GetField (entry.Key) ;
				
				if (field == null || field.FieldType != typeof(bool))
					continue ;
				
				val = (bool)field.GetValue(rp) ;
				if (val == entry.Value)
					return true ;
			}
			
			return default_accept ;
		}
		
		/// <summary>
		/// Called lazily from SortAndCull, so the comparer follows the sortorder in effect at the
		/// first sort and is reused afterwards.
		/// </summary>
		private void SetupComparer ()
		{
			switch (sortorder)
			{
			case RenderListSortOrder.GreaterZ :
				comparer = new RenderListNodeComparerGreaterZ () ;
				break ;
			case RenderListSortOrder.LesserZ :
				comparer = new RenderListNodeComparerLesserZ () ;
				break ;
			default :
				comparer = new RenderListNodeComparerGreaterZ () ;
				break ;
			}
		}
		
		public void SortAndCull (CameraObject camera)
		{
			int i ;
			RenderListNode node ;
				
			for (i = 0 ; i < active_nodes ; i += 1)
			{
				node = nodes[i] ;
				node.culled = false ;
				
				if (camera.force_int_trans)
					node.center.Floor () ;
				
				camera.view_matrix.Mult (node.center, ref node.cam_pos) ;

				if (node.culled == false)
				{
					// Only sprites are culled. Tilemaps instead get their visible tile range
					// written into tilemap_render_box, and other nodes stay unculled.
					if (node.type == RenderListNodeType.Sprite)
						node.culled = camera.CullTest (node.cam_pos, node.cull_radius) ;
					else if (node.type == RenderListNodeType.TileMap)
						camera.ComputeTileMapRenderBox(node, ref node.tilemap_render_box) ;
				}
			}
			
			if (comparer == null)
				SetupComparer () ;
			
			// Only the active range is sorted, so stale pooled nodes past it stay out of the drawn
			// range.
			nodes.Sort (0, active_nodes, comparer) ;
		}
		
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
		
		public bool Add (RenderObject render_object)
		{
			bool success = true ;
			if (active_nodes >= total_nodes)
			{
				nodes.Add(new RenderListNode()) ;
				total_nodes += 1 ;
			}
			nodes[active_nodes].Setup (render_object) ;
			active_nodes += 1 ;
			return success ;
		}
		
		private void drawtilemap (RenderListNode node)
		{
			RenderListNodePersistantData data = null ;
			TileMapRenderBox box = node.tilemap_render_box ;
			
			aldeTor.Assets.TileMapAsset map_asset = node.tilemap ;
			if (map_asset == null)
				return ;
			
			// Fetching the cached data keyed by object_id also marks it used this frame, so the
			// store's Clean keeps it.
			Engine.render.renderlistnode_data_store.GetData (node, out data) ;
			Engine.render.counters.tilemaps += 1 ;

			// Tile quads are rebuilt only when the visible box changed or the node forces a
			// redraw; otherwise the batch from an earlier frame is drawn as it is.
			if (node.force_redraw || (box.Compare(data.prev_renderbox) == false))
			{
				data.prev_renderbox.Set (box) ;
				
				// Capacity only grows: a 20 by 12 tile box needs 240 quads, and later smaller
				// boxes keep the larger batch.
				if (data.quad_batch.max_quads < box.width * box.height)
					data.quad_batch.SetMaxQuads (box.width * box.height) ;
				
				data.quad_batch.SetSpriteSheet (node.spritesheet);
				data.quad_batch.Clear () ;
				if (node.tilelookup_sheet != null)
				{
					data.quad_batch.AddTileMap (node.time, map_asset.map, node.tilelookup_sheet, 
						box.start_x, box.start_y, box.width, box.height,
						box.center) ;
				}
				else
				{
					data.quad_batch.AddTileMap (map_asset.map, 
						box.start_x, box.start_y, box.width, box.height,
						box.center) ;
				}
				Engine.render.counters.tilemap_rebuilds += 1 ;
			}
			
			data.quad_batch.Draw () ;
		}
		
		private void drawtruetypetext (RenderListNode node)
		{
		}
		
		public void Render ()
		{
			int i ;
			RenderListNode node ;
			
			Engine.render.sprite_batch.Clear () ;
			for (i = 0 ; i < active_nodes ; i += 1)
			{
				node = nodes[i] ;
				if (node.culled == false)
				{
					if (node.type == RenderListNodeType.Sprite)
					{
						Engine.render.sprite_batch.SetSpriteSheet (node.spritesheet) ;
						Engine.render.sprite_batch.AddSprite (node.image.colomn, node.image.row,
							node.image.flip_x, node.image.flip_y,
							node.center) ;
						Engine.render.counters.sprites += 1 ;
					}
					else if (node.type == RenderListNodeType.Text)
					{
						Engine.render.sprite_batch.SetSpriteSheet (node.fontsheet) ;
						Engine.render.sprite_batch.AddText (node.text, 
							node.justification.horz, node.justification.vert,
							node.center) ;
					}
					else if (node.type == RenderListNodeType.TileMap)
					{
						Engine.render.sprite_batch.SetSpriteSheet (null) ;
						drawtilemap (node) ;
					}
					else if (node.type == RenderListNodeType.TrueTypeText)
					{
						Engine.render.sprite_batch.SetSpriteSheet (null) ;
						drawtruetypetext (node) ;
					}
				}
			}
			// Draws what was queued, then clears the batch and detaches its sheet, leaving it
			// empty for the next list.
			Engine.render.sprite_batch.Draw () ;
			Engine.render.sprite_batch.Clear () ;
			Engine.render.sprite_batch.SetSpriteSheet (null) ;
		}
	}
}
