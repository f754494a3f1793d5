/*
 * Edits player 0's practice settings, which are size, monsters and lights, kept here as plain ints
 * and mirrored into the player record's enum fields. The values are pulled from the record and
 * shown on the first update. After that, any change made in a frame sets update_required, which
 * pushes the values back and redraws the labels once at the end of Loop. A change comes either
 * from the size, monsters or lights trigger, fired when that menu entry is activated, or from left
 * and right on the matching row; the start and back triggers then set the play mode.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.JsonHelper;

using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Assets;
using GamePlay;

namespace aldeTor.GameObjects
{	
	public class PracticeMenuObject : SimpleTextMenuLayoutObject
	{
		/// <summary>
		/// Each field holds the numeric value of its enum and is used as an index into
		/// Enum.GetNames in UpdateValueStrings.
		/// </summary>
		int size;
		int lights;
		int monsters;
		
		bool update_required;
		
		void PushValues()
		{
			PlayerRecord p = GamePlay.Game.GetPlayerRecord(0);
			p.practice_info.size = (PracticeSizes)size;
			p.practice_info.monsters = (PracticeMonsters)monsters;
			p.practice_info.lights = (PracticeLights)lights;
		}
		
		void PullValues()
		{
			PlayerRecord p = GamePlay.Game.GetPlayerRecord(0);
			
			size = (int)p.practice_info.size;
			monsters = (int)p.practice_info.monsters;
			lights = (int)p.practice_info.lights;
			update_required = true;
		}
		
		void UpdateValueStrings()
		{
			PlayerRecord p = GamePlay.Game.GetPlayerRecord(0);
			
			TextObject t = null;
			
			// Enum.GetNames lists names in value order, so indexing by the value only matches when
			// the enum values run 0, 1, 2 and so on with no gaps. Kids named size_val,
			// monsters_val and lights_val are expected to exist.
			string[] arr = Enum.GetNames(typeof(PracticeSizes));
			FindKid<TextObject>("size_val", ref t, 0); t.text = arr[size];
			
			arr = Enum.GetNames(typeof(PracticeMonsters));
			FindKid<TextObject>("monsters_val", ref t, 0); t.text = arr[monsters];
			
			arr = Enum.GetNames(typeof(PracticeLights));
			FindKid<TextObject>("lights_val", ref t, 0); t.text = arr[lights];
		}
			
		public override void Loop(uint time_delta)
		{
			// Reset first so that only changes made in this frame cause a push; PullValues sets it
			// again on the first update.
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
				// While the menu is inactive, nothing is stepped or pushed and the play mode is
				// left as it is.
				return;
			}
			
			// Activating the size entry fires this trigger through SetMenuItem in the base Loop,
			// which has already run this frame, and each firing steps the value forward once.
			if (Engine.triggers.CheckTrigger("size"))
			{
				size = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeSizes), size, 1, true);
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("monsters"))
			{
				monsters = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeMonsters), monsters, 1, true);
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("lights"))
			{
				lights = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeLights), lights, 1, true);
				update_required = true;
			}
						
			Input.PlayerInputRecord p = Engine.input.game_input.player_input[0];
			switch(selected_item)
			{
			// Row indices follow menu order: 0 is size, 1 is monsters and 2 is lights.
			case 0:
				if (p.left.pressed > 0)
				{
					size = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeSizes), size, -1, false);
					update_required = true;
					Engine.triggers.SetTrigger("size");
				}
				if (p.right.pressed > 0)
				{
					size = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeSizes), size, 1, false);
					update_required = true;
					Engine.triggers.SetTrigger("size");
				}
				break;
			case 1:
				if (p.left.pressed > 0)
				{
					monsters = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeMonsters), monsters, -1, false);
					update_required = true;
					Engine.triggers.SetTrigger("monsters");
				}
				if (p.right.pressed > 0)
				{
					monsters = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeMonsters), monsters, 1, false);
					update_required = true;
					Engine.triggers.SetTrigger("monsters");
				}
				break;
			case 2:
				if (p.left.pressed > 0)
				{
					lights = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeLights), lights, -1, false);
					update_required = true;
					Engine.triggers.SetTrigger("lights");
				}
				if (p.right.pressed > 0)
				{
					lights = Helpers.ObjHelpers.StepEnumInt(typeof(PracticeLights), lights, 1, false);
					update_required = true;
					Engine.triggers.SetTrigger("lights");
				}
				break;
			}
			
			// The arrow branches set these same triggers, so clearing them here keeps that trigger
			// from stepping the value a second time through the checks above on the next frame.
			Engine.triggers.ClearTrigger("size");
			Engine.triggers.ClearTrigger("monsters");
			Engine.triggers.ClearTrigger("lights");
			if (update_required)
			{
				PushValues();
				UpdateValueStrings();
			}
			
			PlayerRecord p2 = Game.GetPlayerRecord(0);
			if (Engine.triggers.CheckTrigger("start"))
			{
				p2.play_mode = PlayMode.Practice;
			}
			if (Engine.triggers.CheckTrigger("back"))
			{
				p2.play_mode = PlayMode.ActionRecipe;
			}
		}
	}
}
