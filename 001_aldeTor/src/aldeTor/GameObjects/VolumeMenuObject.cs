/*
 * Edits the sound effect and music volumes as whole steps from 0 to 10, stored in the save data as
 * ten times the step. The values are pulled on the first update. Changes from left and right on
 * the matching row, from the sfx and music triggers or from restoredefaults set update_required,
 * which writes the values back, applies them through Game.UpdateVolumes and refreshes the labels
 * at the end of Loop. The back trigger saves the file and raises save_error_on if that fails.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.JsonHelper;

using aldeTor;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Assets;
using GamePlay;


namespace aldeTor.GameObjects
{	
	public class VolumeMenuObject : SimpleTextMenuLayoutObject
	{
		int sfx_vol;
		int music_vol;
		
		bool update_required;
		
		void PushValues()
		{
			Game.save_data.sfx_volume = sfx_vol * 10f;
			Game.save_data.music_volume = music_vol * 10f;
			Game.UpdateVolumes(1);
		}
		
		void PullValues()
		{
			// Truncates: a stored 75 reads as step 7, and pushing it back writes 70.
			sfx_vol = (int)(Game.save_data.sfx_volume / 10f);
			music_vol = (int)(Game.save_data.music_volume / 10f);
			update_required = true;
		}
		
		void UpdateValueStrings()
		{
			TextObject t = null;
			
			FindKid<TextObject>("sfx_val", ref t, 0); t.text = sfx_vol.ToString();
			FindKid<TextObject>("music_val", ref t, 0); t.text = music_vol.ToString();
		}
			
		public override void Loop(uint time_delta)
		{
			update_required = false;
			
			base.Loop(time_delta);
			
			if (updates == 1)
			{
				PullValues();
				UpdateValueStrings();
			}
			
			// my actions
			if (!string.IsNullOrEmpty(active_trigger) && !Engine.triggers.CheckTrigger(active_trigger))
			{
				return;
			}
			// Fired when the music entry is activated; each firing raises the step by one.
			if (Engine.triggers.CheckTrigger("music"))
			{
				music_vol = MathHelpers.StepThruRange(music_vol, 1, 0, 10, true);
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("sfx"))
			{
				sfx_vol = MathHelpers.StepThruRange(sfx_vol, 1, 0, 10, true);
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("restoredefaults"))
			{
				// The defaults are step 10 for effects and 7 for music, stored as 100 and 70.
				sfx_vol = 10;
				music_vol = 7;
				update_required = true;
			}
						
			Input.PlayerInputRecord p = Engine.input.game_input.player_input[0];
			switch(selected_item)
			{
			case 0:
				if (p.left.pressed > 0)
				{
					sfx_vol = MathHelpers.StepThruRange(sfx_vol, -1, 0, 10, false);
					update_required = true;
					Engine.triggers.SetTrigger("sfx");
				}
				if (p.right.pressed > 0)
				{
					sfx_vol = MathHelpers.StepThruRange(sfx_vol, 1, 0, 10, false);
					update_required = true;
					Engine.triggers.SetTrigger("sfx");
				}
				break;
			case 1:
				if (p.left.pressed > 0)
				{
					music_vol = MathHelpers.StepThruRange(music_vol, -1, 0, 10, false);
					update_required = true;
					Engine.triggers.SetTrigger("music");
				}
				if (p.right.pressed > 0)
				{
					music_vol = MathHelpers.StepThruRange(music_vol, 1, 0, 10, false);
					update_required = true;
					Engine.triggers.SetTrigger("music");
				}
				break;
			}
			

			if (Engine.triggers.CheckTrigger("back"))
			{
				// save out volume settings
				if (!Game.save_data.Save())
				{
					Engine.triggers.SetTrigger("save_error_on");
				}
			}
			// The arrow branches set the sfx and music triggers too, so clearing them here keeps
			// the checks above from stepping the value again on the next frame.
			Engine.triggers.ClearTrigger("sfx");
			Engine.triggers.ClearTrigger("music");
			Engine.triggers.ClearTrigger("restoredefaults");
			
			if (update_required)
			{
				PushValues();
				UpdateValueStrings();
			}

		}
	}
}
