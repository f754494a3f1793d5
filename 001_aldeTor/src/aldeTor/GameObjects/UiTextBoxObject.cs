/*
 * A paged dialog box that reveals its text one character at a time and pauses the game while it is
 * open. On first use it builds three kids in turn: a tile frame for the border, then a portrait
 * sprite once the frame's sprite sheet is present, then the text once both sheets and the font are
 * found. Building can therefore take several frames. Each frame it reasserts the player_pause
 * trigger, stops the default clock and advances the reveal timer, and it turns to the next page
 * when a fully shown page gets an action press. Finish undoes the pause, fires done_trigger and
 * kills the box.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.JsonHelper;
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Assets;

namespace aldeTor.GameObjects
{
	public class UiTextBoxObject : GameObject
	{
		/// <summary>
		/// Pages are read in order up to the first null slot, ten at most.
		/// </summary>
		public UiTextBoxPage[] pages = new UiTextBoxPage[10];
		
		int current_page;
		/// <summary>
		/// Number of characters of the current page shown so far, from 0 up to the page length.
		/// </summary>
		int current_char;
		
		// instance settings
		public Vec3 start_pos;
		public string done_trigger;
		public string image_spritesheet;
		public string border_spritesheet;
		public string fontsheet;
		public string render_layer;
		
		public int width = 20;
		public int height = 8;
		/// <summary>
		/// Reset value of char_countdown for each character, in the same units as time_delta.
		/// </summary>
		public int char_delay = 250;
		
		// components we have to have at runtime
		TileFrameObject tileframe_obj = null;
		TextObject text_obj = null;
		SpriteObject image_obj = null;
		
		/// <summary>
		/// Starts at 0, so the first character appears on the first frame.
		/// </summary>
		public int char_countdown;
		
		/// <summary>
		/// Restores clock speed 1 and clears the pause that Loop sets every frame, so the game
		/// resumes only once this is called.
		/// </summary>
		public void Finish()
		{
			Engine.clocks.SetSpeed("default", 1);
			Engine.triggers.ClearTrigger("player_pause");

			if (!string.IsNullOrEmpty(done_trigger))
			{
				Engine.triggers.SetTrigger(done_trigger);
			}
			Kill();
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			// offset all position my our start position
			if (updates == 1)
			{
				VelocityObject u = null;
				// The first VelocityObject kid is moved to start_pos and looped once so that the
				// box starts there.
				FindKid<VelocityObject>(0, ref u); 
				if (u != null && start_pos != null)
				{
					u.trans.val.Set(start_pos);
					u.Loop(0);
				}
			}
			
			// have one tileframe
			if (tileframe_obj == null)
			{
				// the background frame
				CreateKid<TileFrameObject>(ref tileframe_obj);
				tileframe_obj.spritesheet = border_spritesheet;
				tileframe_obj.tileframesheet = "textbox_frame";
				tileframe_obj.width = width;
				tileframe_obj.height = height;
				tileframe_obj.render_layer = render_layer;
				AttachmentObject a = null; tileframe_obj.CreateKid<AttachmentObject>(ref a); 
				a.target_id = id;
				TransformObject t = null; tileframe_obj.CreateKid<TransformObject>(ref t); 
				t.mat.Trans(new Vec3(0,0,-10)); // in front of the spritesheet
				((GameObject)tileframe_obj).KidsLoop(0);
				((GameObject)tileframe_obj).Loop(0);				
			}
			
			// x=-outer border, y=mid border(upside down)
			if (image_obj == null && tileframe_obj != null && tileframe_obj.spritesheet_asset != null)
			{
				SpriteSheetAsset sprite_asset = null; Engine.assets.Find<SpriteSheetAsset>(image_spritesheet, ref sprite_asset);
				if (sprite_asset != null)
				{
					CreateKid<SpriteObject>(ref image_obj);
					image_obj.spritesheet = image_spritesheet;
					AttachmentObject a = null; image_obj.CreateKid<AttachmentObject>(ref a); 
					a.target_id = id;
					TransformObject t = null; image_obj.CreateKid<TransformObject>(ref t); 
					// The portrait sits halfway up the frame and one border tile plus half its own
					// width in. Example: 16-unit frame tiles, height 8 and a 32-wide portrait give
					// y 64 and x 32.
					float y = tileframe_obj.spritesheet_asset.sprite_height * height;
					y /= 2.0f;
					float x = tileframe_obj.spritesheet_asset.sprite_width;
					x += sprite_asset.sprite_width/2;
					t.mat.Trans(new Vec3(x,y,0));
					image_obj.render_layer = render_layer;
					((GameObject)image_obj).KidsLoop(0);
					((GameObject)image_obj).Loop(0);
				}
			}
			
			// x = -outer border, y = mid border, y -= 1 sprite height for frame, -= 1 sprite height/2 for us
			if (text_obj == null && image_obj != null && image_obj.spritesheet_asset != null &&
			    tileframe_obj != null && tileframe_obj.spritesheet_asset != null)
			{
				FontSheetAsset sprite_asset = null; Engine.assets.Find<FontSheetAsset>(fontsheet, ref sprite_asset);
				if (sprite_asset != null)
				{
					CreateKid<TextObject>(ref text_obj);
					text_obj.fontsheet = fontsheet;
					AttachmentObject a = null; text_obj.CreateKid<AttachmentObject>(ref a); 
					a.target_id = id;
					TransformObject t = null; text_obj.CreateKid<TransformObject>(ref t); 
					// The text starts one frame row and half a glyph below the top and to the
					// right of the portrait. Example: 16-unit frame tiles, height 8, 8-unit glyphs
					// and a 32-wide portrait give y 128-16-4=108 and x 16+4+48=68.
					float y = tileframe_obj.spritesheet_asset.sprite_height * height;
					y -= tileframe_obj.spritesheet_asset.sprite_height;
					y -= sprite_asset.sprite_height/2;
					float x = tileframe_obj.spritesheet_asset.sprite_width;
					x += sprite_asset.sprite_width/2;
					x += image_obj.spritesheet_asset.sprite_width*1.5f;
					t.mat.Trans(new Vec3(x,y,0));
					text_obj.render_layer = render_layer;
					((GameObject)text_obj).KidsLoop(0);
					((GameObject)text_obj).Loop(0);
				}
			}

			// Set every frame rather than once, so gameplay stays paused for as long as the box
			// lives.
			Engine.triggers.SetTrigger("player_pause");
			Engine.clocks.SetSpeed("default", 0);
				// A missing or empty current page ends the box at once.
				if (pages[current_page] == null || string.IsNullOrEmpty(pages[current_page].text))
				{
					Finish();
					return;
				}
				
				int page_len = pages[current_page].text.Length;
				// An action press turns the page only after all of it has been revealed, and the
				// countdown then restarts at the full delay for the new page.
				if (current_char == page_len && 
					Engine.input.game_input.player_input[0].action.pressed > 0)
				{
					current_page++;
					current_char = 0;
					char_countdown = char_delay;
					if (current_page >= pages.GetLength(0) || pages[current_page] == null)
					{
						Finish();
						return;
					}
				}
				
				// have we timed out this char?
				char_countdown -= (int)time_delta;
				if (Engine.input.game_input.player_input[0].action.held > 0)
				{
					char_countdown -= (int)time_delta;
				}
				if (char_countdown <= 0)
				{
					current_char++;
					char_countdown = char_delay;
					
					if (current_char < page_len)
					{
						// Plays a blip for the character just revealed, alternating two sounds by
						// position and skipping spaces and newlines. The last character of a page
						// stays silent because current_char then equals page_len.
						string c = pages[current_page].text.Substring(current_char-1, 1);
						if (!c.Equals(" ") && !c.Equals("\n"))
						{
							if ((current_char % 2) == 0)
							{
								Engine.sound.SoundPlay(1, "text1", 0, GamePlay.Game.save_data.sfx_volume, 0);
							}
							else
							{
								Engine.sound.SoundPlay(1, "text2", 0, GamePlay.Game.save_data.sfx_volume, 0);
							}
						}
					}
					// cap it, any char triggers end of page
					current_char = Math.Min(current_char, page_len);
				}
				
				// update images and copy
				if (text_obj != null)
				{
					// current_char never exceeds page_len, so the substring stays in range.
					text_obj.text = pages[current_page].text.Substring(0,current_char);
				}
				// A page without an image keeps the previous portrait.
				if (image_obj != null && pages[current_page].image != null)
				{
					image_obj.image.Set(pages[current_page].image);
				}
		}
		
		public UiTextBoxObject()
		{
			tileframe_obj = null;
			text_obj = null;
		}
	}
}
