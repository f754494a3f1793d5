/*
 * Collects quads into CPU-side float arrays, one array per vertex attribute, and sends them to the
 * GPU in a single draw call. Init or InitForSprites must run first to size those arrays, the
 * shared index buffer and the VertexBuffer. Every Add method, directly or through AddSprite, asks
 * CheckSpace for room, writes four vertices at slot current_quads and then bumps the count. When
 * the batch is full, CheckSpace flushes it, grows it or refuses the quad. Draw uploads the arrays
 * if anything changed since the last upload, binds the texture and draws, while Clear only resets
 * the count.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using aldeTor.GameObjects;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.TileMaps;

namespace aldeTor.Render
{
	public class QuadBatch
	{
		/// <summary>
		/// Each quad owns four consecutive vertices and six indices, which form the two triangles
		/// built in hw_setmaxquads.
		/// </summary>
		const int VERTS_PER_QUAD = 4;
		const int INDICES_PER_SPRITE = 6;
		
		/// <summary>
		/// Number of quads queued since the last Clear; it is also the slot where the next quad's
		/// vertices are written.
		/// </summary>
		public int		current_quads;
		public bool		auto_grow;
		public bool		auto_draw;
		public bool		auto_clear;
		/// <summary>
		/// True while the VertexBuffer holds the arrays as of the last upload; Add paths that set
		/// it false make Draw upload again before drawing.
		/// </summary>
		private bool	committed;
		/// <summary>
		/// Capacity in quads of the arrays and the VertexBuffer; hw_setmaxquads replaces zero or
		/// negative requests with 64.
		/// </summary>
		public int		max_quads { get; private set; }
		
		// Only think about a sprite sheet or a texture, not both
		private SpriteSheetAsset	sprite_sheet;
		private TextureAsset		texture;
		
		// Scratch Values
		private Vec3				scratch;

		// Hardware Rendering
		int							vert_attr_count;
		VertexFormat[]				vert_attr_formats;
		int[]						floats_per_vert_attr;
		/// <summary>
		/// One float array per attribute, laid out quad by quad: vertex v of quad q starts at
		/// floats_per_vert_attr[a] * (4*q + v).
		/// </summary>
		float[][]					vert_attrs;
		ushort[]					indices;
		VertexBuffer				vbo;

		//------------------------------
		public QuadBatch()
		{
			// The constructor allocates no buffers; Init or InitForSprites must be called before
			// any quad is added.
			sprite_sheet	= null;
			
			texture	        = null;
			committed		= false;
			
			scratch			= new Vec3();
		}

		//------------------------------
		public void Dispose()
		{
			// Releases the VertexBuffer; the CPU arrays are left as they are.
			hw_dispose();
			
			sprite_sheet	= null;
			texture	        = null;
		}

		//------------------------------
		public void Init(int max_quads, int[] vert_attr_indices, int[] floats_per_attr)
		{
			hw_init(max_quads, vert_attr_indices, floats_per_attr);
		}

		//------------------------------
		public void InitForSprites(int max_sprites)
		{
			int[]	attrs;
			int[]	floats;
			
			// Attribute 0 holds 3 floats per vertex, filled by GetSpriteVerts or by the x, y, z of
			// AddQuad. Attribute 1 holds 2 floats for texture coordinates. hw_addsprites relies on
			// this layout.
			attrs	= new int[2]{ 0, 1 };
			floats	= new int[2]{ 3, 2 };
			
			Init(max_sprites, attrs, floats);
		}

		//------------------------------
		public void SetMaxQuads(int max_quads)
		{
			// Reallocates the buffers but keeps the queued quads, so it can be called mid-batch,
			// as CheckSpace does when growing.
			hw_setmaxquads(max_quads);
		}

		//------------------------------
		public void CommitData()
		{
			hw_commitdata();
			
			committed = true;
		}

		//------------------------------
		public void Draw()
		{
			// An empty batch issues no draw call and leaves committed and the counters untouched.
			if (current_quads <= 0)
				return;

			// Uploads only when a quad was added since the last upload, so drawing the same batch
			// twice with auto_clear off costs one upload.
			if (!committed)
				CommitData();
			
			hw_draw();
			
			// Rendering counters
			Engine.render.counters.draw_calls++;
			// Two triangles per quad, e.g. 50 quads add 100.
			Engine.render.counters.triangles	+= (current_quads * 2);
			
			// Without auto_clear the quads stay queued, and the next Draw repeats them along with
			// any new ones.
			if (auto_clear)
				Clear();
		}

		//------------------------------
		public void Clear()
		{
			// hw_clear does nothing, so old vertex data stays in the arrays and later Adds simply
			// overwrite it.
			hw_clear();
			
			current_quads	= 0;
			committed		= false;
		}

		//------------------------------
		public void SetTexture(TextureAsset asset)
		{
			// Unlike SetSpriteSheet this does not flush, so quads already queued are drawn with
			// whatever texture is set when Draw runs.
			texture = asset;
		}

		//------------------------------
		public void SetSpriteSheet(SpriteSheetAsset asset)
		{
			// Always draw if there is an old sprite sheet
			if (sprite_sheet != null)
			{
				// Setting the same sheet again (matched by id) changes nothing, so callers can set
				// it per sprite without forcing a flush.
				if (asset != null && sprite_sheet.id == asset.id)
					return;
				
				// The queued quads use the old sheet's texture, so they are drawn before it is
				// replaced; switching from no sheet never flushes.
				if (auto_draw)
					Draw();
			}
			
			sprite_sheet	= asset;
			// A null asset leaves both sheet and texture cleared, so AddSprite, AddText and
			// AddTileMap return false until a sheet is set.
			texture			= null;
			
			if (sprite_sheet != null)
				SetTexture(sprite_sheet.texture_asset);
		}

		//------------------------------
		public bool CheckSpace()
		{
			// When the batch is full, auto_draw takes precedence over auto_grow. A flush only
			// empties the batch if auto_clear is also set. Otherwise the batch stays full and the
			// quad is refused.
			if (current_quads >= max_quads)
			{
				// Try to Draw
				if (auto_draw)
				{
					Draw();
				}
				// Try to Grow
				else if (auto_grow)
				{
					SetMaxQuads(max_quads * 2);
				}
				// We're FUBAR
				else
				{
					return false;
				}
			}
			
			// After a grow this is true; after a flush it is true only if auto_clear emptied the
			// batch.
			return current_quads < max_quads;
		}

		//------------------------------
		public bool AddQuad(float[] data)
		{
			// data must hold all four vertices interleaved, as hw_addquad reads them.
			if (!CheckSpace())
				return false;
			
			hw_addquad( data );
			
			current_quads++;
			committed = false;
			
			return true;
		}

		//------------------------------
		public bool AddSprite(int col, int row, bool flip_x, bool flip_y, Vec3 center)
		{
			// Sprites need a sheet for both corner positions and texture coordinates.
			if (sprite_sheet == null)
				return false;
			
			if (!CheckSpace())
				return false;
			
			hw_addsprites( col, row, flip_x, flip_y, center );
			
			current_quads++;
			committed = false;
			
			return true;
		}

		//------------------------------
		public bool AddSprite(int col, int row, Vec3 center)
		{
			return AddSprite(col, row, false, false, center);
		}

		//------------------------------
		public bool AddSprite(SpriteImage sprite, Vec3 center)
		{
			return AddSprite(sprite.colomn, sprite.row, sprite.flip_x, sprite.flip_y, center);
		}

		//------------------------------
		public bool AddText(string text, eTextHorzJustify hjustify, eTextVertJustify vjustify, Vec3 center)
		{
			char[]					chars;
			int						count;
			char					ch;
			int						i;
			FontSheetAsset			fsheet;
			FontChar				font_char;

			// No string to write
			if (text == null)
				return true;
			
			// No sprite sheet to draw sprites with
			if (sprite_sheet == null)
				return false;
			
			// Grab the font called via type coersion
			fsheet	= null;
			// Only a FontSheetAsset carries glyph metrics; any other sheet makes the call return
			// false without drawing.
			if (sprite_sheet is FontSheetAsset)
				fsheet = (FontSheetAsset)sprite_sheet;
			if (fsheet == null)
				return false;
			
			Engine.render.counters.texts++;
			
			// Convert string into a list of chars
			chars = text.ToCharArray();
			count = chars.GetLength(0);
			
			// Calculate the justification starting points
			scratch.Set(center);
			// Both offsets are measured from the first line (start index 0). Each newline later
			// gets its own horizontal offset, but the vertical offset is applied only once.
			scratch.x += fsheet.GetTextLineJustificationOffset(chars, count, 0, hjustify);
			scratch.y += fsheet.GetTextLineJustificationOffset(chars, count, 0, vjustify);
			
			// For each character in the string
			for (i = 0; i < count; i++)
			{
				ch = chars[i];
				
				// Space
				if (ch == ' ')
				{
					scratch.x += fsheet.space_width;
				}
				// New line
				else if (ch == '\n')
				{
					// Lines stack by decreasing y, each one char_height below the previous line.
					scratch.y -= fsheet.char_height;
					scratch.x  = center.x;
					// i+1 is the first character of the next line, so each line is justified on
					// its own.
					scratch.x += fsheet.GetTextLineJustificationOffset(chars, count, i+1, hjustify);
				}
				// Normal Font Char
				else
				{
					font_char	= fsheet.GetSprite(ch);
					// A character without a glyph, or whose glyph has a negative row or column,
					// leaves a gap of default_char_width instead of failing the call.
					if (font_char == null || font_char.row < 0 || font_char.colomn < 0)
					{
						scratch.x += fsheet.default_char_width;
						continue;
					}
					
					// The return value is not checked, so true means the text was walked, not that
					// every glyph was queued.
					AddSprite(font_char.colomn, font_char.row,  scratch);
					
					Engine.render.counters.text_chars++;
					
					// The pen advances by the glyph's own width, so proportional fonts line up.
					scratch.x += font_char.width;
				}
			}

			// Success
			return true;
		}

		//------------------------------
		public bool AddTileMap(TileMap map, int start_x, int start_y, int count_x, int count_y, Vec3 center)
		{
			int		tx;
			int		ty;
			int		tile_sheet_index;
			int		tile_sheet_row;
			int		tile_sheet_col;
			
			if (sprite_sheet == null)
				return false;
			
			// Starting position
			scratch.Set(center);
			// center is the map's corner; the half-size offset puts the first sprite's center
			// inside it, e.g. 16x16 sprites start at center + (8, 8).
			scratch.x += sprite_sheet.half_sprite_width;
			scratch.y += sprite_sheet.half_sprite_height;
			
			// Dimensions
			count_x += start_x;
			// The counts become exclusive end indices: start_x 2 with count_x 3 visits columns 2,
			// 3 and 4.
			count_y += start_y;
			
			// Loop through the map
			for (ty=start_y; ty<count_y; ty++)
			{
				for (tx=start_x; tx<count_x; tx++)
				{
					tile_sheet_index = map.GetTile(tx, ty);
					// Tile 0 is treated as empty unless the map sets render_tile_zero.
					if (tile_sheet_index != 0 || map.render_tile_zero)
					{
						// Indices past the end of the sheet are skipped, but the cursor still
						// advances so the layout stays aligned.
						if (tile_sheet_index < sprite_sheet.total_sprites)
						{
							// Tiles are numbered row by row across the sheet: with 10 columns,
							// index 23 gives row 2, column 3.
							tile_sheet_row = (int)tile_sheet_index / sprite_sheet.sprite_cols_per_row;
							tile_sheet_col = (int)tile_sheet_index % sprite_sheet.sprite_cols_per_row;
							
							AddSprite(tile_sheet_col, tile_sheet_row, scratch);
							
							Engine.render.counters.tilemap_tiles++;
						}
					}
					
					scratch.x += sprite_sheet.sprite_width;
				}
				
				// Each map row is placed sprite_height further along y, with x reset to the first
				// column's center.
				scratch.x  = center.x + sprite_sheet.half_sprite_width;
				scratch.y += sprite_sheet.sprite_height;
			}
			
			return true;
		}

		//------------------------------
		public bool AddTileMap(uint time, TileMap map, TileLookupSheetAsset lookup, int start_x, int start_y, int count_x, int count_y, Vec3 center)
		{
			int			tx;
			int			ty;
			SpriteImage	image;
			
			if (sprite_sheet == null)
				return false;
			
			// Starting position
			scratch.Set(center);
			scratch.x += sprite_sheet.half_sprite_width;
			scratch.y += sprite_sheet.half_sprite_height;
			
			// Dimensions
			count_x += start_x;
			count_y += start_y;
			
			// Loop through the map
			for (ty=start_y; ty<count_y; ty++)
			{
				for (tx=start_x; tx<count_x; tx++)
				{
					// The lookup decides from the map cell and the time whether a tile is drawn
					// and which image and flips it uses; placement matches the other overload.
					if (lookup.GetSpriteImage(map, tx, ty, time, out image))
					{
						AddSprite(image, scratch);
						Engine.render.counters.tilemap_tiles++;
					}
					
					scratch.x += sprite_sheet.sprite_width;
				}
				
				scratch.x  = center.x + sprite_sheet.half_sprite_width;
				scratch.y += sprite_sheet.sprite_height;
			}
			
			return true;
		}



		////////// HardWare Specific ///////////////////////////////////////
		//------------------------------
		private void hw_dispose()
		{
			if (vbo != null)
				vbo.Dispose();
		}
		
		//------------------------------
		private void hw_init(int max_quads, int[] vert_attr_indices, int[] floats_per_attr)
		{
			sprite_sheet	= null;
			texture         = null;

			// The array is cloned, so later changes to the caller's array cannot pull the layout
			// out of step with the allocated arrays.
			floats_per_vert_attr	= (int[])floats_per_attr.Clone();
			vert_attr_count			= floats_per_vert_attr.GetLength(0);
			
			vert_attr_formats		= new VertexFormat[vert_attr_count];
			vert_attrs				= new float[vert_attr_count][];
			for (int i=0; i<vert_attr_count; i++)
			{
				// These arrays are only placeholders; hw_setmaxquads replaces each one with an
				// array sized for the full capacity.
				vert_attrs[i] = new float[ floats_per_vert_attr[i] ];
				// Widths 1 to 4 map to Float through Float4; any other width is declared as
				// Float4.
				switch( floats_per_vert_attr[i] )
				{
					case 1:		vert_attr_formats[i] = VertexFormat.Float;		break;
					case 2:		vert_attr_formats[i] = VertexFormat.Float2;		break;
					case 3:		vert_attr_formats[i] = VertexFormat.Float3;		break;
					case 4:		vert_attr_formats[i] = VertexFormat.Float4;		break;
					default:	vert_attr_formats[i] = VertexFormat.Float4;		break;
				}
			}
			
			// Runs last because the VertexBuffer it creates needs vert_attr_formats.
			SetMaxQuads(max_quads);
		}
		
		//------------------------------
		private void hw_setmaxquads(int max_quads)
		{
			if (max_quads <= 0)
				max_quads = 64;
			this.max_quads = max_quads;

			indices			= new ushort[max_quads * INDICES_PER_SPRITE];

			if (vbo != null)
				vbo.Dispose();
			// The old buffer is released before a new one is created with room for 4 vertices and
			// 6 indices per quad.
			vbo				= new VertexBuffer(VERTS_PER_QUAD * max_quads, INDICES_PER_SPRITE * max_quads, vert_attr_formats);
			for (int i=0; i<vert_attr_count; i++)
			{
				float[]		tmp_verts;
				
				tmp_verts	= new float[max_quads * VERTS_PER_QUAD * floats_per_vert_attr[i]];
				// Copies the queued quads' floats into the new array, e.g. 10 quads with 3-float
				// positions copy 120 floats (480 bytes).
				if (current_quads > 0)
					Buffer.BlockCopy(vert_attrs[i], 0, tmp_verts, 0, current_quads * VERTS_PER_QUAD * floats_per_vert_attr[i] * sizeof(float));
				
				vert_attrs[i] = tmp_verts;
			}
			
			// Quad i uses vertices 4i to 4i+3 as triangles (0,1,2) and (3,2,1), which share the
			// 1-2 diagonal and wind the same way for the corner order bottom-left, top-left,
			// bottom-right, top-right. Vertex numbers are stored as ushort, so they stay in range
			// only up to 16384 quads.
			for (int i=0; i<max_quads; i++)
			{
				int		a, b;
				
				a = i * INDICES_PER_SPRITE;
				b = i * VERTS_PER_QUAD;
				indices[a+0]	= (ushort)(b+0);
				indices[a+1]	= (ushort)(b+1);
				indices[a+2]	= (ushort)(b+2);
				indices[a+3]	= (ushort)(b+3);
				indices[a+4]	= (ushort)(b+2);
				indices[a+5]	= (ushort)(b+1);
			}
			vbo.SetIndices(indices);
		}

		//------------------------------
		private void hw_commitdata()
		{
			for (int i=0; i<vert_attr_count; i++)
			{
				// Uploads only the filled part of each attribute stream, four vertices per queued
				// quad.
				vbo.SetVertices(i, vert_attrs[i], 0, 0, (current_quads * VERTS_PER_QUAD) );
			}
			
			committed = true;
		}

		//------------------------------
		private void hw_draw()
		{
			// With no texture set, nothing is rebound and texture unit 0 keeps whatever it already
			// holds.
			if (texture != null)
				Engine.render.graphics.SetTexture(0, texture.PSM_Texture2D);
			
			Engine.render.graphics.SetVertexBuffer(0, vbo);
			// Six indices per quad, matching the index buffer set in hw_setmaxquads.
			Engine.render.graphics.DrawArrays(DrawMode.Triangles, 0, INDICES_PER_SPRITE*current_quads);
		}
		
		//------------------------------
		private void hw_clear()
		{
		}
		
		//------------------------------
		private void hw_addsprites(int col, int row, bool flip_x, bool flip_y, Vec3 center)
		{
			// Each call writes one quad at its block start, e.g. quad 5 with 3-float positions
			// starts at 5*3*4 = 60. Attribute 0 gets the corners around center and attribute 1 the
			// cell's texture coordinates.
			sprite_sheet.GetSpriteVerts( center.x, center.y, center.z, vert_attrs[0], current_quads*floats_per_vert_attr[0]*4, floats_per_vert_attr[0] );
			sprite_sheet.GetSpriteUVs( col, row, flip_x, flip_y, vert_attrs[1], current_quads*floats_per_vert_attr[1]*4, floats_per_vert_attr[1] );
		}
		
		//------------------------------
		private void hw_addquad(float[] data)
		{
			int		h,offset;
			int		data_i;
			
			data_i		= 0;
			// data is vertex-major: for each vertex, every attribute's floats in turn. With widths
			// {3, 2}, data holds 20 floats, and data[5] is the first position float of vertex 1.
			for (int v=0; v<4; v++)
			{
				for (int a=0; a<vert_attr_count; a++)
				{
					int components = floats_per_vert_attr[a];
					
					offset = (components * 4 * current_quads) + (components * v);
					for (h=0; h<components; h++)
					{
						vert_attrs[a][offset]	= data[data_i];
						offset++;
						data_i++;
					}
				}
			}
		}
		
		//------------------------------
		public bool AddQuad(float start_x, float start_y, float z, float width, float height, float start_u, float start_v, float uv_width, float uv_height)
		{
			// Requires attribute 0 to be at least 3 floats wide and attribute 1 at least 2, as
			// InitForSprites sets up.
			if (!CheckSpace())
				return false;
			
			// Corner order matches the index pattern; here "bottom" means start_y + height.
			int offset1 = floats_per_vert_attr[0]*current_quads*4;
			int offset2 = floats_per_vert_attr[1]*current_quads*4;

			// Bottom Left
			vert_attrs[0][offset1+0]	= start_x;
			vert_attrs[0][offset1+1]	= start_y + height;
			vert_attrs[0][offset1+2]	= z;
			vert_attrs[1][offset2+0]	= start_u;
			vert_attrs[1][offset2+1]	= start_v + uv_height;
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Top Left
			vert_attrs[0][offset1+0]	= start_x;
			vert_attrs[0][offset1+1]	= start_y;
			vert_attrs[0][offset1+2]	= z;
			vert_attrs[1][offset2+0]	= start_u;
			vert_attrs[1][offset2+1]	= start_v;
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Bottom Right
			vert_attrs[0][offset1+0]	= start_x + width;
			vert_attrs[0][offset1+1]	= start_y + height;
			vert_attrs[0][offset1+2]	= z;
			vert_attrs[1][offset2+0]	= start_u + uv_width;
			vert_attrs[1][offset2+1]	= start_v + uv_height;
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Top Right
			vert_attrs[0][offset1+0]	= start_x + width;
			vert_attrs[0][offset1+1]	= start_y;
			vert_attrs[0][offset1+2]	= z;
			vert_attrs[1][offset2+0]	= start_u + uv_width;
			vert_attrs[1][offset2+1]	= start_v;

			// Increment Number of Quads
			current_quads++;
			return true;
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public bool AddPointLight2D(LightGroupNode node)
		{
			// Expects attributes 0 and 1 to be at least 4 floats wide.
			if (!CheckSpace())
				return false;

			int		offset1, offset2;
			float	x, y;
			float	w, h;
			float	radius;
			float	exp;
			
			// Location
			float		px,py;
			
			px			= node.position.x;
			py			= node.position.y;
			radius		= node.falloff_radius;
			exp			= node.falloff_exp;
			
			// The colour is divided by the layer's light scale, e.g. lightscale 2 halves a diffuse
			// of 1.0 to 0.5. x is reused below for the quad's left edge.
			x			= (1.0f / Engine.render.active_render_layer.deferred2d_options.lightscale);
			float	col_r = (node.diffuse.r * x);
			float	col_g = (node.diffuse.g * x);
			float	col_b = (node.diffuse.b * x);
			
			offset1		= floats_per_vert_attr[0] * current_quads*4;
			offset2		= floats_per_vert_attr[1] * current_quads*4;
			
			// World space for verts
			x			= px - radius;
			y			= py - radius;
			w			= 2.0f * radius;
			h			= 2.0f * radius;
		
			// Bottom Left
			vert_attrs[0][offset1+0]	= x;			// 0
			vert_attrs[0][offset1+1]	= y + h;		// 1
			// Floats 2 and 3 of attribute 0 carry the corner as -1 or 1 per axis, and float 3 of
			// attribute 1 carries falloff_exp.
			vert_attrs[0][offset1+2]	= -1.0f;		// 2
			vert_attrs[0][offset1+3]	= 1.0f;			// 3
			vert_attrs[1][offset2+0]	= col_r;		// 0
			vert_attrs[1][offset2+1]	= col_g;		// 1
			vert_attrs[1][offset2+2]	= col_b;		// 2
			vert_attrs[1][offset2+3]	= exp;			// 3
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Top Left
			vert_attrs[0][offset1+0]	= x;			// 0
			vert_attrs[0][offset1+1]	= y;			// 1
			vert_attrs[0][offset1+2]	= -1.0f;		// 2
			vert_attrs[0][offset1+3]	= -1.0f;		// 3
			vert_attrs[1][offset2+0]	= col_r;		// 0
			vert_attrs[1][offset2+1]	= col_g;		// 1
			vert_attrs[1][offset2+2]	= col_b;		// 2
			vert_attrs[1][offset2+3]	= exp;			// 3
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Bottom Right
			vert_attrs[0][offset1+0]	= x + w;		// 0
			vert_attrs[0][offset1+1]	= y + h;		// 1
			vert_attrs[0][offset1+2]	= 1.0f;			// 2
			vert_attrs[0][offset1+3]	= 1.0f;			// 3
			vert_attrs[1][offset2+0]	= col_r;		// 0
			vert_attrs[1][offset2+1]	= col_g;		// 1
			vert_attrs[1][offset2+2]	= col_b;		// 2
			vert_attrs[1][offset2+3]	= exp;			// 3
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Top Right
			vert_attrs[0][offset1+0]	= x + w;		// 0
			vert_attrs[0][offset1+1]	= y;			// 1
			vert_attrs[0][offset1+2]	= 1.0f;			// 2
			vert_attrs[0][offset1+3]	= -1.0f;		// 3
			vert_attrs[1][offset2+0]	= col_r;		// 0
			vert_attrs[1][offset2+1]	= col_g;		// 1
			vert_attrs[1][offset2+2]	= col_b;		// 2
			vert_attrs[1][offset2+3]	= exp;			// 3
		
			// Increment Number of Quads
			current_quads++;
			return true;
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public bool AddDirLight2D(CameraObject camera, LightGroupNode node)
		{
			// Expects attributes 0 and 1 to be at least 4 floats wide.
			if (!CheckSpace())
				return false;
			
			int				offset1, offset2;
			float			x, y;
			float			w, h;
			
			// Facing local coords (2d only)
			float			facing_x, facing_y;
		
			float			uv_start;
			float			col1_r, col1_g, col1_b;
			float			col2_r, col2_g, col2_b;
			float			alpha;
			float			col1_alpha;
			float			col2_alpha;
			OrthoCameraObject	oc;
			float			wx;

			// Vertex alpha
			alpha		= 1.0f;

			// Starting Color
			col1_alpha	= 1.0f;
			
			// Determine End Color (Y attenuation)
			col2_alpha	= 1.0f;
			// Attenuation applies only to orthographic cameras. It is sampled at the camera's top
			// and bottom values, each offset by element 13 of the inverse view matrix, giving one
			// factor per edge.
			if(node.y_attenuate && camera is OrthoCameraObject)
			{
				oc	= (OrthoCameraObject)camera;
				
				wx			= oc.iview_matrix.matrix[13] + oc.top;
				col1_alpha 	= node.y_attenuation.GetOutputVal(wx);
				
				wx			= oc.iview_matrix.matrix[13] + oc.bottom;
				col2_alpha 	= node.y_attenuation.GetOutputVal(wx);
			}
			
			// Here uv_start holds the reciprocal of the light scale, not a texture coordinate.
			uv_start  = (1.0f / Engine.render.active_render_layer.deferred2d_options.lightscale);
			col1_r	  = node.diffuse.r * uv_start * col1_alpha;
			col1_g	  = node.diffuse.g * uv_start * col1_alpha;
			col1_b	  = node.diffuse.b * uv_start * col1_alpha;
			col2_r	  = node.diffuse.r * uv_start * col2_alpha;
			col2_g	  = node.diffuse.g * uv_start * col2_alpha;
			col2_b	  = node.diffuse.b * uv_start * col2_alpha;
			
			// A fixed quad from -1 to 1 on both axes, whatever the camera or light position; only
			// the direction and the colours vary.
			x			= -1;
			y			= -1;
			w			= 2;
			h			= 2;
			
			facing_x	= node.direction.x;
			facing_y	= node.direction.y;
			
			offset1		= floats_per_vert_attr[0] * current_quads*4;
			offset2		= floats_per_vert_attr[1] * current_quads*4;

			// Bottom Left
			vert_attrs[0][offset1+0]	= x;			// 0
			vert_attrs[0][offset1+1]	= y + h;		// 1
			vert_attrs[0][offset1+2]	= facing_x;		// 2
			vert_attrs[0][offset1+3]	= facing_y;		// 3
			// Vertices at y + h (1) take col1 from the top edge, and those at y (-1) take col2
			// from the bottom edge.
			vert_attrs[1][offset2+0]	= col1_r;		// 0
			vert_attrs[1][offset2+1]	= col1_g;		// 1
			vert_attrs[1][offset2+2]	= col1_b;		// 2
			vert_attrs[1][offset2+3]	= alpha;		// 3
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Top Left
			vert_attrs[0][offset1+0]	= x;			// 0
			vert_attrs[0][offset1+1]	= y;			// 1
			vert_attrs[0][offset1+2]	= facing_x;		// 2
			vert_attrs[0][offset1+3]	= facing_y;		// 3
			vert_attrs[1][offset2+0]	= col2_r;		// 0
			vert_attrs[1][offset2+1]	= col2_g;		// 1
			vert_attrs[1][offset2+2]	= col2_b;		// 2
			vert_attrs[1][offset2+3]	= alpha;		// 3
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Bottom Right
			vert_attrs[0][offset1+0]	= x + w;		// 0
			vert_attrs[0][offset1+1]	= y + h;		// 1
			vert_attrs[0][offset1+2]	= facing_x;		// 2
			vert_attrs[0][offset1+3]	= facing_y;		// 3
			vert_attrs[1][offset2+0]	= col1_r;		// 0
			vert_attrs[1][offset2+1]	= col1_g;		// 1
			vert_attrs[1][offset2+2]	= col1_b;		// 2
			vert_attrs[1][offset2+3]	= alpha;		// 3
			offset1 += floats_per_vert_attr[0];
			offset2 += floats_per_vert_attr[1];
			
			// Top Right
			vert_attrs[0][offset1+0]	= x + w;		// 0
			vert_attrs[0][offset1+1]	= y;			// 1
			vert_attrs[0][offset1+2]	= facing_x;		// 2
			vert_attrs[0][offset1+3]	= facing_y;		// 3
			vert_attrs[1][offset2+0]	= col2_r;		// 0
			vert_attrs[1][offset2+1]	= col2_g;		// 1
			vert_attrs[1][offset2+2]	= col2_b;		// 2
			vert_attrs[1][offset2+3]	= alpha;		// 3
		
			// Increment Number of Quads
			current_quads++;
			return true;
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public bool AddSpotLight2D(LightGroupNode node)
		{
			// Expects three attributes, each as wide as attribute 0 (4 floats), because offset1
			// indexes all three arrays.
			if (!CheckSpace())
				return false;

			int		offset1;
			float	x, y;
			float	w, h;
			float	radius;
			float	exp;
			
			// Location
			float		px,py;
			
			// Spot
			float		spot_exp;
			float		intensity;
			
			// Facing
			float		facing_x, facing_y;
			
			px			= node.position.x;
			py			= node.position.y;
			radius		= node.falloff_radius;
			exp			= node.falloff_exp;
			
			intensity	= node.spot_min_intensity;
			spot_exp	= node.spot_exp;
			
			facing_x	= node.direction.x;
			facing_y	= node.direction.y;

			// One offset serves all three attributes, e.g. quad 3 starts at 4*3*4 = 48 in each of
			// them.
			offset1		= floats_per_vert_attr[0] * current_quads*4;
			
			float rx 	= (1.0f / Engine.render.active_render_layer.deferred2d_options.lightscale);
			float	col_r = (node.diffuse.r * rx);
			float	col_g = (node.diffuse.g * rx);
			float	col_b = (node.diffuse.b * rx);
			
			// World space for verts
			x			= px - radius;
			y			= py - radius;
			w			= 2.0f * radius;
			h			= 2.0f * radius;
		
			// Bottom Left
			vert_attrs[0][offset1+0]	= x;			// 0
			vert_attrs[0][offset1+1]	= y + h;		// 1
			vert_attrs[0][offset1+2]	= -1.0f;		// 2
			vert_attrs[0][offset1+3]	= 1.0f;			// 3
			vert_attrs[1][offset1+0]	= col_r;		// 0
			vert_attrs[1][offset1+1]	= col_g;		// 1
			vert_attrs[1][offset1+2]	= col_b;		// 2
			vert_attrs[1][offset1+3]	= exp;			// 3
			// Attribute 2 carries the direction, spot_exp and spot_min_intensity on every corner.
			vert_attrs[2][offset1+0]	= facing_x;		// 0
			vert_attrs[2][offset1+1]	= facing_y;		// 1
			vert_attrs[2][offset1+2]	= spot_exp;		// 2
			vert_attrs[2][offset1+3]	= intensity;	// 3
			offset1 += floats_per_vert_attr[0];
			
			// Top Left
			vert_attrs[0][offset1+0]	= x;			// 0
			vert_attrs[0][offset1+1]	= y;			// 1
			vert_attrs[0][offset1+2]	= -1.0f;		// 2
			vert_attrs[0][offset1+3]	= -1.0f;		// 3
			vert_attrs[1][offset1+0]	= col_r;		// 0
			vert_attrs[1][offset1+1]	= col_g;		// 1
			vert_attrs[1][offset1+2]	= col_b;		// 2
			vert_attrs[1][offset1+3]	= exp;			// 3
			vert_attrs[2][offset1+0]	= facing_x;		// 0
			vert_attrs[2][offset1+1]	= facing_y;		// 1
			vert_attrs[2][offset1+2]	= spot_exp;		// 2
			vert_attrs[2][offset1+3]	= intensity;	// 3
			offset1 += floats_per_vert_attr[0];
			
			// Bottom Right
			vert_attrs[0][offset1+0]	= x + w;		// 0
			vert_attrs[0][offset1+1]	= y + h;		// 1
			vert_attrs[0][offset1+2]	= 1.0f;			// 2
			vert_attrs[0][offset1+3]	= 1.0f;			// 3
			vert_attrs[1][offset1+0]	= col_r;		// 0
			vert_attrs[1][offset1+1]	= col_g;		// 1
			vert_attrs[1][offset1+2]	= col_b;		// 2
			vert_attrs[1][offset1+3]	= exp;			// 3
			vert_attrs[2][offset1+0]	= facing_x;		// 0
			vert_attrs[2][offset1+1]	= facing_y;		// 1
			vert_attrs[2][offset1+2]	= spot_exp;		// 2
			vert_attrs[2][offset1+3]	= intensity;	// 3
			offset1 += floats_per_vert_attr[0];

			// Top Right
			vert_attrs[0][offset1+0]	= x + w;		// 0
			vert_attrs[0][offset1+1]	= y;			// 1
			vert_attrs[0][offset1+2]	= 1.0f;			// 2
			vert_attrs[0][offset1+3]	= -1.0f;		// 3
			vert_attrs[1][offset1+0]	= col_r;		// 0
			vert_attrs[1][offset1+1]	= col_g;		// 1
			vert_attrs[1][offset1+2]	= col_b;		// 2
			vert_attrs[1][offset1+3]	= exp;			// 3
			vert_attrs[2][offset1+0]	= facing_x;		// 0
			vert_attrs[2][offset1+1]	= facing_y;		// 1
			vert_attrs[2][offset1+2]	= spot_exp;		// 2
			vert_attrs[2][offset1+3]	= intensity;	// 3
		
			// Increment Number of Quads
			current_quads++;
			return true;
		}
	}
}
