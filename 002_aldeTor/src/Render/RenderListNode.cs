/*
 * Copies one render object into a pooled node that RenderList can cull, sort and draw. The generic
 * Setup copies the shared fields and dispatches on the object's runtime class to a type-specific
 * overload. GetMapCoords turns a world point into tile indices for a tilemap node.
 * BuildPointLightShadMap2d casts rays from a light through such a tilemap to fill the occlusion
 * bytes used by LightGroup's shadowed passes.
 */
using System;
using aldeTor.GameObjects;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Helpers;

namespace aldeTor.Render
{
	public class RenderListNode
	{
		public uint object_id ;
		public RenderListNodeType type ;
		public RenderProperties render_properties ;
		
		/// <summary>
		/// Reset and set by RenderList.SortAndCull each frame before Render reads it.
		/// </summary>
		public bool culled ;
		public Vec3 cam_pos ;
		public float cull_radius ;
		public Vec3 center ;
		
		public SpriteImage image ;
		public string text ;
		public SpriteSheetAsset spritesheet ;
		public FontSheetAsset fontsheet ;
		public TileMapAsset tilemap ;
		public TileMapRenderBox tilemap_render_box ;
		public TilePropertiesSheetAsset tileproperties_sheet ;
        public TileLookupSheetAsset tilelookup_sheet;
		public bool force_redraw ;
		public bool use_tile_animations ;
		public bool draw_tile_borders ;
		public uint time ;
		public TextJustification justification ;
		public TrueTypeFontAsset ttf ;
		
		public RenderListNode ()
		{
			culled = false ;
			cam_pos = new Vec3 () ;
			center = new Vec3 () ;
			cull_radius = 0 ;
			tilemap_render_box = new TileMapRenderBox () ;
			render_properties = new RenderProperties () ;
			image = new SpriteImage () ;
			justification = new TextJustification() ;
		}
		
		public void Setup (RenderObject obj)
		{
			object_id = obj.id ;
			render_properties.Set (obj.render_properties);
			center.Set (obj.center);
			cull_radius = obj.cull_radius ;
			time = obj.total_time ;
			
			// An object of none of these classes keeps the type and asset fields from the node's
			// previous use.
			if (obj is SpriteObject)
				Setup (obj as SpriteObject) ;
			else if (obj is TileMapObject)
				Setup (obj as TileMapObject) ;
			else if (obj is TextObject)
				Setup (obj as TextObject) ;
			else if (obj is TrueTypeTextObject)
				Setup (obj as TrueTypeTextObject) ;
		}
		
		public void Setup (SpriteObject sprite)
		{
			type = RenderListNodeType.Sprite ;
			image.Set (sprite.image) ;
			spritesheet = sprite.spritesheet_asset ;
		}
		
		public void Setup (TileMapObject tilemap)
		{
			type = RenderListNodeType.TileMap ;
			this.tilemap = tilemap.tilemap_asset ;
			spritesheet = tilemap.spritesheet_asset ;
			tileproperties_sheet = tilemap.tileproperties_sheet_asset ;
			tilelookup_sheet = tilemap.tilelookup_sheet_asset ;
			force_redraw = tilemap.force_redraw ;
			draw_tile_borders = tilemap.draw_tile_borders ;
			use_tile_animations = tilemap.use_tile_animations ;
		}
		
		public void Setup (TextObject text)
		{
			type = RenderListNodeType.Text ;
			fontsheet = text.fontsheet_asset ;
			justification.Set(text.justification) ;
			this.text = text.text ;
		}
		
		public void Setup (TrueTypeTextObject text)
		{
			type = RenderListNodeType.TrueTypeText ;
			ttf = text.ttf_asset ;
			justification.Set(text.justification) ;
			this.text = text.text ;
		}
		
		/// <summary>
		/// Treats center as the map's minimum corner and the sprite size as the tile size. Example:
		/// center.x 100, sprite_width 16 and map width 10 give a range of 100 to 260, so point.x
		/// 137 maps to column 2. Points outside are clamped to the first or last column or row and
		/// the method returns false.
		/// </summary>
		public bool GetMapCoords (Vec3 point, out int x, out int y)
		{
			float min_x, max_x, min_y, max_y ;
			bool accurate = false ;
			
			x = 0 ;
			y = 0 ;
			
			if (tilemap == null || spritesheet == null)
				return false ;
			
			min_x = center.x ;
			max_x = tilemap.map.width * spritesheet.sprite_width ;
			max_x += min_x ;
			
			min_y = center.y ;
			max_y = tilemap.map.height * spritesheet.sprite_height ;
			max_y += min_y ;
			
			accurate = true ;
			
            if (point.x < min_x)
			{
				x = 0 ;
				accurate = false ;
			}
            else if (point.x > max_x)
			{
				x = tilemap.map.width - 1 ;
				accurate = false ;
			}
			else
				x = (int)((point.x - min_x) / spritesheet.sprite_width) ;
			
            if (point.y < min_y)
			{
				y = 0 ;
				accurate = false ;
			}
            else if (point.y > max_y)
			{
				y = tilemap.map.height - 1 ;
				accurate = false ;
			}
			else
				y = (int)((point.y - min_y) / spritesheet.sprite_height) ;
			
			return accurate ;
		}
		
		/// <summary>
		/// Static scratch vectors shared by every call, so shadowmap builds must not run
		/// concurrently.
		/// </summary>
		private static Vec3 test = new Vec3 (0.0f) ;
		private static Vec3 dir = new Vec3 (0.0f) ;
		private static Vec3 offset = new Vec3 (0.0f) ;
		private static Vec3 tile_offset = new Vec3 (0.0f) ;
		
		public static void BuildPointLightShadMap2d (LightGroupNode light_node, RenderListNode map_node,
			byte[] output)
		{
			float angle ;
			int i ;
			float rad_per_step, dist ;
			
			int output_length = output.GetLength(0) ;
			SpriteSheetAsset spritesheet = null ;
			int x, y, tile_id ;
			TilePropertiesSheetAsset properties_sheet = null ;
			TileProperties properties ;
			float dist_x, dist_y, dist_step ;
			TileMapAsset tilemap = null ;
			float tile_min_x, tile_min_y ;
			
			// Each output byte is one angle step. Dividing by length minus one puts the last entry
			// back at 2π; for example, 257 bytes give steps of 2π/256.
			rad_per_step = 2.0f * (float)Math.PI / (float)(output_length - 1) ;
            
            // Fill the output with white.
            ArrayHelpers.PopulateArray<byte>(output, 255) ;
			
			angle = 0 ;
			
			spritesheet = map_node.spritesheet ;
			// The early returns leave every entry at 255, the value a ray gets when it reaches the
			// full falloff radius.
			if (spritesheet == null)
				return ;
			
			tilemap = map_node.tilemap ;
			if (tilemap == null)
				return ;
				
			properties_sheet = map_node.tileproperties_sheet ;
			if (properties_sheet == null)
				return ;
			
			tile_min_x = map_node.center.x ;
			tile_min_y = map_node.center.y ;
			
			for (i = 0 ; i < output_length ; i += 1)
			{
				dist = 0 ;
				dir.x = (float)Math.Cos (angle) ;
				dir.y = (float)Math.Sin (angle) ;
				test.Set (light_node.position) ;
				// Marches along the ray one tile at a time. It stops on a tile with no properties
				// or with block_light, or once the distance reaches the falloff radius.
				while (dist < light_node.falloff_radius)
				{
					offset.x = test.x - tile_min_x ;
					offset.y = test.y - tile_min_y ;
					x = (int)Math.Floor (offset.x /(float) spritesheet.sprite_width) ;
					y = (int)Math.Floor (offset.y /(float) spritesheet.sprite_height) ;
					
					tile_id = tilemap.map.GetTile (x, y) ;
					properties = null ;
					properties_sheet.GetTileProperties (tile_id, out properties) ;
					
					if (properties == null || properties.block_light)
						break ;
						
					tile_offset.x = offset.x - x * spritesheet.sprite_width ;
					tile_offset.y = offset.y - y * spritesheet.sprite_height ;
					
					// Computes the distance along the ray to the next vertical tile edge. The 0.01
					// nudge puts the next sample inside the neighboring tile rather than on the
					// edge. A zero component falls back to falloff_radius, which ends the march if
					// that step is chosen.
					if (dir.x > 0)
						dist_x = (spritesheet.sprite_width - tile_offset.x + 0.01f) / dir.x ;
					else if (dir.x < 0)
						dist_x = (-tile_offset.x - 0.01f) / dir.x ;
					else
						dist_x = light_node.falloff_radius ;
					
					if (dir.y > 0)
						dist_y = (spritesheet.sprite_height - tile_offset.y + 0.01f) / dir.y ;
					else if (dir.y < 0)
						dist_y = (-tile_offset.y - 0.01f) / dir.y ;
					else
						dist_y = light_node.falloff_radius ;
						
					// Stepping to the nearer edge moves the sample into the next tile the ray
					// crosses.
					if (dist_x < dist_y)
						dist_step = dist_x ;
					else
						dist_step = dist_y ;
						
					test.AddMult (dir, dist_step) ;
						
					dist += dist_step ;
				}
				
				// The reached distance can overshoot the radius on the last step, so it is
				// normalized and clamped. Example: falloff_radius 128 and a wall reached at 64
				// give 0.5 * 255 = 127.5, stored as 127.
				dist /= light_node.falloff_radius ;
				dist = Math.Max (dist, 0) ;
				dist = Math.Min (dist, 1.0f) ;
				
				dist *= 255.0f ;
					
				if ((byte)dist < output[i])
					output[i] = (byte)dist ;
				
				angle += rad_per_step ;
			}
			angle = 0 ;
		}
	}
}
