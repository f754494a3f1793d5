/*
 * Lets the player scroll through up to ten game modes with left and right on the first menu row,
 * showing each mode's label, its plaque image and either its description or its locked text. A
 * mode counts as unlocked when the deepest level recorded for its unlock_mode reaches
 * unlock_level, or when the config unlocks all modes; only then does the advance trigger fire the
 * mode's play trigger. The panel text is refreshed on the first update and whenever the mode
 * changes, while the plaque row is recomputed every frame.
 */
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
	/// <summary>
	/// Data for one selectable mode, filled from outside; unlock_mode defaults to ActionRecipe.
	/// </summary>
	public class GameSelectMenuItem
	{
		public GameSelectMenuItem()
		{
			image = new SpriteImage();
			unlock_mode = PlayMode.ActionRecipe;
		}
		public string play_trigger;
		public SpriteImage image;
		public string label;
		public string description;
		public PlayMode unlock_mode;
		public int unlock_level;
		public string locked_descr;
	}
	
	public class GameSelectMenuObject : SimpleTextMenuLayoutObject
	{
		public string advance_trigger;
		public GameSelectMenuItem[] game_modes;
		/// <summary>
		/// Must equal the number of filled game_modes slots. The constructor leaves it at 0, and
		/// both the left/right stepping and the right arrow use it as the upper bound.
		/// </summary>
		public int num_game_modes;
		public int current_game_mode;
		
		public GameSelectMenuObject()
		{
			current_game_mode = 0;
			advance_trigger = "advance";
			game_modes = new GameSelectMenuItem[10];
		}
		
		public void UpdateItems()
		{
			TextObject t = null;
			SpriteObject s = null;
			
			// game_modes[current_game_mode] must be non-null, so slot 0 has to be filled before
			// the first update.
			GameSelectMenuItem game_mode = game_modes[current_game_mode];
			GamePlay.PlayerRecord p = GamePlay.Game.GetPlayerRecord(0);
			
			// need to get unlock status
			if (FindKid<TextObject>("gmode_advance", ref t, 0))
			{
				t.text = game_mode.label;
			}
			if (FindKid<TextObject>("gmode_descr", ref t, 0))
			{
				if (GamePlay.Game.save_data.deepest_levels[game_mode.unlock_mode] >= game_mode.unlock_level ||
					GamePlay.Game.conf.unlock_all_modes)
				{
					t.text = game_mode.description;
				}
				else
				{
					t.text = game_mode.locked_descr;
				}
			}
			if (FindKid<SpriteObject>("gmode_plaque", ref s, 0))
			{
				s.image.Set(game_mode.image);
			}
			if (FindKid<SpriteObject>("gmode_left", ref s, 0))
			{
				if (current_game_mode == 0)
				{
					s.hide = true;
				}
				else
				{
					s.hide = false;
				}
			}
			if (FindKid<SpriteObject>("gmode_right", ref s, 0))
			{
				if (current_game_mode == num_game_modes-1)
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
			
			if (updates == 1)
			{
				UpdateItems();
			}
			
			if (selected_item == 0)
			{
				Input.PlayerInputRecord p = Engine.input.game_input.player_input[0];
				int prev_value = current_game_mode;
				
				// left
				if (p.left.pressed > 0)
				{
					current_game_mode = MathHelpers.StepThruRange(current_game_mode, -1, 0, num_game_modes-1, false);
				}
				
				// right
				if (p.right.pressed > 0)
				{
					current_game_mode = MathHelpers.StepThruRange(current_game_mode, 1, 0, num_game_modes-1, false);
				}
				
				// did we change?
				if (prev_value != current_game_mode)
				{
					Engine.triggers.SetTrigger("menu_select");
					UpdateItems();
				}
			}
			
			// Looked up every frame for the unlock checks that follow.
			GameSelectMenuItem game_mode = game_modes[current_game_mode];
			GamePlay.PlayerRecord player = GamePlay.Game.GetPlayerRecord(0);
			
			if (Engine.triggers.CheckTrigger(advance_trigger))
			{
				// Cleared on use, so one advance press starts the mode at most once, and a press
				// on a locked mode is simply dropped.
				Engine.triggers.ClearTrigger(advance_trigger);
				
				// are we really allowed to play it?
				if (GamePlay.Game.save_data.deepest_levels[game_mode.unlock_mode] >= game_mode.unlock_level ||
					GamePlay.Game.conf.unlock_all_modes)
				{
					Engine.triggers.SetTrigger(game_modes[current_game_mode].play_trigger);
				}
			}
			
			// if we can't play it, blank the panel
			SpriteObject s = null;
			if (FindKid<SpriteObject>("gmode_plaque", ref s, 0))
			{
				if (selected_item == 0 && 
					GamePlay.Game.save_data.deepest_levels[game_mode.unlock_mode] >= game_mode.unlock_level ||
					GamePlay.Game.conf.unlock_all_modes)
				{
					// show the image
					s.image.row = 0;
				}
				else
				{
					// hide the image
					s.image.row = 1;
				}
			}
		}
	}
}
