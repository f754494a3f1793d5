using System.Collections.Generic;
using System.Collections.Concurrent;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Imaging;

using aldeTor.Assets;
using aldeTor.TileMaps;
using aldeTor.Mathematics;
using aldeTor.GameObjects;

namespace aldeTor.Render
{
	/// <summary>
	/// Sprite rendering helper.
	/// This class makes it easy to render sprites, even when dealing with multiple sprite sheets.
	/// </summary>
	public class SpriteBatch
	{
		/// <summary>
		/// One four-float slot per sprite in both pos_data and img_data. Position uses x, y, z plus
		/// one unused float; the image slot holds column, row, flip x and flip y.
		/// </summary>
		private const int FLOATS_PER_SPRITE = 4;
		
		public bool auto_draw;
		public bool auto_clear;
		
		public int max_sprites;
		public int current_sprites;
		
		private SpriteSheetAsset sprite_sheet;
		private Vec3 scratch;
		
		private QuadBatch quads;
		private float[] pos_data;
		private float[] img_data;
		private Vec4 sprite_size;
		
		/// <summary>
		/// sprite renderer
		/// </summary>
		public SpriteBatch(int max_sprites){
			sprite_sheet = null;
			this.max_sprites = max_sprites;
			scratch = new Vec3();
			hw_init(max_sprites);
		}
		
		/// <summary>
		/// Clear the sprites
		/// </summary>
		public void Clear(){
			hw_clear();
			current_sprites = 0;
		}
		
		public void Draw(){
			// An empty batch issues no GPU draw and, with auto_clear on, is not cleared.
			if (current_sprites <= 0){
				return;
			}
			hw_draw();
			if (auto_clear){
				Clear();
			}
		}
		
		/// <summary>
		/// Add a sprite to render
		/// </summary>
		public bool AddSprite(int col, int row, bool flip_x, bool flip_y, Vec3 center){
			// When full, the batch is flushed only if auto_draw is on and auto_clear then resets
			// the count. Otherwise the sprite is not added and false is returned.
			if (current_sprites >= max_sprites && auto_draw){
				Draw();
			}
			if (current_sprites >= max_sprites){
				return false;
			}
			hw_addsprites(col, row, flip_x, flip_y, center);
			current_sprites++;
			return true;
		}
		
		/// <summary>
		/// Set a spritesheet to use to render.  If this spritesheet is already set, nothing occurs.
		/// </summary>
		public void SetSpriteSheet(SpriteSheetAsset asset){
			// Any sheet change, including setting null, flushes pending quads when auto_draw is
			// on. Those quads were built against the old sheet, and hw_draw reads the sheet at
			// draw time.
			if (sprite_sheet != null){
				if ((asset != null) && (sprite_sheet.id == asset.id)){
					// no change
					return;
				}
				// flush existing quads
				if (auto_draw){
					Draw();
				}
			}
			sprite_sheet = asset;
		}
		
		/// <summary>
		/// Add a sprite to render
		/// </summary>
		public bool AddSprite(int col, int row, Vec3 center){
			return AddSprite(col, row, false, false, center);
		}
		
		/// <summary>
		/// Add a sprite to render
		/// </summary>
		public bool AddSprite(SpriteImage sprite, Vec3 center){
			return AddSprite(sprite.colomn, sprite.row, sprite.flip_x, sprite.flip_y, center);
		}
		
		/// <summary>
		/// Add runtime asset sprites
		/// </summary>
		public bool AddText(string text, eTextHorzJustify justify, Vec3 center){
			// A null string counts as success and adds nothing. A missing or non-font sheet
			// returns false.
			if (text == null){
				return true;
			}
				
			if (sprite_sheet == null){
				return false;
			}
			
			FontSheetAsset font_sheet = null;
			
			if (sprite_sheet is FontSheetAsset){
				font_sheet = (FontSheetAsset)sprite_sheet;
			}
			
			if (font_sheet == null){
				return false;
			}
			
			char[] chars = text.ToCharArray();
			int count = chars.GetLength(0);
			
			scratch.Set(center);
			char c;
			for (int i = 0; i < count; i++){
				c = chars[i];
				if (c == ' '){
					scratch.x += font_sheet.space_width;
				}
				else if (c == '\n'){
					// A newline moves down by one character height and returns to the starting x.
					// Y decreases downward here.
					scratch.y -= font_sheet.char_height;
					scratch.x = center.x;
				}
				else {
					FontChar f_char = font_sheet.GetSprite(c);
					// Characters with no glyph, or with negative cell indices, advance like a
					// space so the layout stays aligned.
					if (f_char == null || f_char.row < 0 || f_char.colomn < 0){
						// empty sprite; just move the scratch position
						scratch.x += font_sheet.space_width;
					}
					else {
						AddSprite(f_char.colomn, f_char.row, scratch);
						scratch.x += f_char.width;
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// Creates and adds sprites based on a tile map.  This incurs allocation and garbage, use best on 
		/// non static tile maps that only change per-frame, not in structures like update or physics loops.
		/// </summary>
		public bool AddTileMap(TileMap map, int start_x, int start_y, int count_x, int count_y, Vec3 center){
			if (sprite_sheet == null){
				return false;
			}
			
			scratch.Set(center);
			
			// Offsets by half a tile so the center argument acts as the map's lower-left corner,
			// since each sprite is placed by its own center.
			scratch.x += sprite_sheet.half_sprite_width;
			scratch.y += sprite_sheet.half_sprite_height;
			
			// The counts become exclusive end indices. For example, start_x 2 with count_x 3
			// covers columns 2, 3 and 4.
			count_x += start_x;
			count_y += start_y;
			
			for (int y = start_y; y < count_y; y++){
				for (int x = start_x; x < count_x; x++){
					int tile_id = map.GetTile(x, y);
					// Tile 0 is skipped unless the map asks for it. Ids at or beyond total_sprites
					// are skipped but still take up space.
					if ((tile_id != 0) || (map.render_tile_zero)){
						if (tile_id < sprite_sheet.total_sprites){
							// Row-major lookup. With 8 columns per row, tile 19 is at row 2,
							// column 3.
							int row = tile_id / sprite_sheet.sprite_cols_per_row;
							int colomn = tile_id % sprite_sheet.sprite_cols_per_row;
							AddSprite(colomn, row, scratch);
						}
					}
					scratch.x += sprite_sheet.sprite_width;
				}
				scratch.x = center.x + sprite_sheet.half_sprite_width;
				scratch.y += sprite_sheet.sprite_height;
			}
			
			return true;
		}
		
		/// <summary>
		/// Creates and adds sprites based on a tile map.  This uses TileLookup to perform animations as well as match
		/// rendering to tile values.  This method will pull the sprites based on the current game time.  This incurs
		/// allocation and garbage, use best on non static tile maps that only change per-frame, not in structures like
		/// update or physics loops.
		/// </summary>
		public bool AddTileMap(uint time, TileMap map, TileLookupSheetAsset lookup, int start_x, int start_y, int count_x, int count_y, Vec3 center){
			if (sprite_sheet == null){
				return false;
			}
			
			// A new list each call is the allocation the summary warns about. GetSpriteImages
			// fills it for each tile.
			System.Collections.Generic.List<SpriteImage> animations = new System.Collections.Generic.List<SpriteImage>();
			
			scratch.Set(center);
			
			scratch.x += sprite_sheet.half_sprite_width;
			scratch.y += sprite_sheet.half_sprite_height;
			
			count_x += start_x;
			count_y += start_y;
			
			for (int y = start_y; y < count_y; y++){
				for (int x = start_x; x < count_x; x++){
					// the tile lookup sheet will tell us what sprites to render
					lookup.GetSpriteImages(map, x, y, time, ref animations);
					for (int a = 0; a < animations.Count; a++){
						AddSprite(animations[a], scratch);
					}
					// slide over one tile
					scratch.x += sprite_sheet.sprite_width;
				}
				scratch.x = center.x + sprite_sheet.half_sprite_width;
				scratch.y += sprite_sheet.sprite_height;
			}
			
			// The list is local and dropped after this, so clearing it has no lasting effect.
			animations.Clear();
			
			return true;
		}
		
		// hw dependent functions for managing sprite batch using 4 floats per sprite.
		private void hw_init(int max_sprites){
			// One vertex attribute of 3 floats: local x, y and, in z, the quad index.
			int[] attributes = { 0 };
			int[] sizes = { 3 };
			
			quads = new QuadBatch();
			quads.Init(max_sprites, attributes, sizes);
			
			pos_data = new float[FLOATS_PER_SPRITE * max_sprites];
			img_data = new float[FLOATS_PER_SPRITE * max_sprites];
			sprite_size = new Vec4();
			
			// prime quad locations
			float[] quad_local_vert_pos = { 	-0.5f, 0.5f, 0.0f,
												-0.5f,-0.5f, 0.0f,
												0.5f, 0.5f, 0.0f,
												0.5f,-0.5f, 0.0f,
				};
			
			for (int i = 0; i < max_sprites; i++){
				// set the quad number.  All four vertexes will occur in the same location and will read their
				// correct position from the position uniform array
				quad_local_vert_pos[2] = i;
				quad_local_vert_pos[5] = i;
				quad_local_vert_pos[8] = i;
				quad_local_vert_pos[11] = i;
				
				quads.AddQuad(quad_local_vert_pos);
			}
			
			quads.CommitData();
		}
		
		private void hw_dispose(){
			quads.Dispose();
		}
		
		private void hw_draw(){
			if (sprite_sheet != null) {
				sprite_size.Set(sprite_sheet.sprite_width, sprite_sheet.sprite_height, sprite_sheet.uv_spacing_x, sprite_sheet.uv_spacing_y);
			}
			// Uniform 1 holds sprite width and height plus UV spacing. Uniforms 2 and 3 get only
			// the first current_sprites slots. These indices must match the active shader's
			// layout.
			Engine.render.active_shader.PSM_ShaderProgram.SetUniformValue(1, sprite_size.vals);
			Engine.render.active_shader.PSM_ShaderProgram.SetUniformValue(2, pos_data, 0, 0, current_sprites);
			Engine.render.active_shader.PSM_ShaderProgram.SetUniformValue(3, img_data, 0, 0, current_sprites);
			
			if (sprite_sheet != null){
				quads.SetTexture(sprite_sheet.texture_asset);
			}
			// Only the first current_sprites prebuilt quads are drawn. Later quads would read
			// stale slots.
			quads.current_quads = current_sprites;
			quads.Draw();
		}
		
		private void hw_clear(){
		}
		
		private void hw_addsprites(int col, int row, bool flip_x, bool flip_y, Vec3 center){
			int posimg_offset = current_sprites * FLOATS_PER_SPRITE;
			
			// set the world pos
			pos_data[posimg_offset] = center.x;
			pos_data[posimg_offset + 1] = center.y;
			pos_data[posimg_offset + 2] = center.z;
			
			// set the image xy
			img_data[posimg_offset] = col;
			img_data[posimg_offset + 1] = row;
			
			// set the flip
			if (flip_x){
				// Flip is stored as -1 for flipped and 0 for normal, and the shader interprets
				// these values.
				img_data[posimg_offset + 2] = -1;
			}
			else {
				img_data[posimg_offset + 2] = 0;
			}
			if (flip_y){
				img_data[posimg_offset + 3] = -1;	
			}
			else {
				img_data[posimg_offset + 3] = 0;
			}
		}
	}
}
