/*
 * Top menu that, on the sdl platform, turns a pause press while it is active into the quit
 * trigger.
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
	public class TopMenuObject : SimpleTextMenuLayoutObject
	{		
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			if (Engine.platform.Equals("sdl") && 
				Engine.triggers.CheckTrigger(active_trigger) && 
				Engine.input.game_input.player_input[0].pause.pressed > 0)
			{
				Engine.triggers.SetTrigger("quit");
			}
			
			// adjust for continue being off
			if (updates == 1 && !Game.save_data.continue_data.valid)
			{
				// With no valid continue save, the first entry is dropped on the first update:
				// entries 1 and 2 each move down one slot and the count shrinks, so slot 2 stays
				// filled but can no longer be reached.
				item_count--;
				menu_items[0].Set(menu_items[1]);
				menu_items[1].Set(menu_items[2]);
			}
		}
	}
}
