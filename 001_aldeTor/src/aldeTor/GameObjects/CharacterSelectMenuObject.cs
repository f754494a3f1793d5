/*
 * Runs the character picker: left and right on the first menu row walk through a fixed display
 * order of twelve slots, the name and art for the chosen slot are refreshed every frame, and the
 * advance trigger writes the choice into the save data, applies it to player 0 and saves.
 * Character 0 is the random choice, and characters 1 to 11 index the configured name list and
 * sprite rows one below their number.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.JsonHelper;

using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using GamePlay;


namespace aldeTor.GameObjects
{	
	public class CharacterSelectMenuObject : SimpleTextMenuLayoutObject
	{
		/// <summary>
		/// Trigger that commits the current choice; Loop checks it every frame.
		/// </summary>
		public string advance_trigger;
		
		public int num_characters;
		public int current_character;
		public int current_index;
		
		// this is the display order
		public int[] character_display_order = new int[]{ 0, 1, 6, 11, 3, 5, 4, 9, 7, 2, 10, 8 };
		
		// default to 12 for split screen mode
		public CharacterSelectMenuObject()
		{
			advance_trigger = "back";
			num_characters = 12;
			
			// unlike savefile directly, we want to start with the "real" character selected
			current_character = Game.save_data.character_select;
			SetIndexFromCharacter();
		}
		
		/// <summary>
		/// Linear search for current_character in the display order. If it is absent, current_index
		/// keeps its old value, which is 0 on a new object; character 6, for example, gives index
		/// 2.
		/// </summary>
		public void SetIndexFromCharacter()
		{
			for (int i = 0;i < character_display_order.GetLength(0);++i)
			{
				if (character_display_order[i] == current_character)
				{
					current_index = i;
				}
			}
		}
		
		public void UpdateItems()
		{
			TextObject t = null;
			SpriteObject s = null;
			
			GamePlay.PlayerRecord p = GamePlay.Game.GetPlayerRecord(0);
			
			if (FindKid<TextObject>("character_descr", ref t, 0))
			{
				// Example: character 3 shows name entry 2, while character 0 has no entry and
				// shows Random.
				if (current_character > 0)
				{
					// set from our data file now
					t.text =  Game.conf.character_names[current_character-1];
				}
				else
				{
					t.text = "Random";
				}
			}
			if (FindKid<SpriteObject>("character_sprite", ref s, 0))
			{
				if (current_character > 0)
				{
					// char select images are in column 6
					s.image.colomn = 6;
					s.image.row = current_character-1;
				}
				else
				{
					// 12, 12
					s.image.row = 12;
					s.image.colomn = 12;
				}
			}
			if (FindKid<SpriteObject>("character_left", ref s, 0))
			{
				// The arrows hide at the ends of the display order, so the left one is hidden at
				// index 0 and the right one at index num_characters-1.
				if (current_index == 0)
				{
					s.hide = true;
				}
				else
				{
					s.hide = false;
				}
			}
			if (FindKid<SpriteObject>("character_right", ref s, 0))
			{
				if (current_index == num_characters-1)
				{
					s.hide = true;
				}
				else
				{
					s.hide = false;
				}
			}
		}
		
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			UpdateItems();
			
			if (selected_item == 0)
			{
				Input.PlayerInputRecord p = Engine.input.game_input.player_input[0];
				int prev_value = current_index;
				
				// left
				if (p.left.pressed > 0)
				{
					// Both arrows are handled in the same frame, so pressing left and right
					// together leaves the index unchanged.
					current_index = MathHelpers.StepThruRange(current_index, -1, 0, num_characters-1, false);
				}
				
				// right
				if (p.right.pressed > 0)
				{
					current_index = MathHelpers.StepThruRange(current_index, 1, 0, num_characters-1, false);
				}
				
				// put it back
				current_character = character_display_order[current_index];
					
				// did we change?
				if (prev_value != current_index)
				{
					Engine.triggers.SetTrigger("menu_select");
					UpdateItems();
				}
			}
			
			if (Engine.triggers.CheckTrigger(advance_trigger))
			{
				// The save stores the character number, not the display index; the constructor
				// maps it back through SetIndexFromCharacter.
				Game.save_data.character_select = current_character;
				
				// make our character selection current
				PlayerRecord p = Game.GetPlayerRecord(0);
				p.SelectCharacter();
				
				// save out character selection
				if (!Game.save_data.Save())
				{
					Engine.triggers.SetTrigger("save_error_on");
				}
			}
		}
	}
}
