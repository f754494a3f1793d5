/*
 * Base class for vertical text menus driven by player 0's up, down and action input. On the first
 * Loop it counts the leading filled menu_items slots, or, if there are none, takes its TextObject
 * kids in index order as items. Each frame the selection is clamped to the item range. A change
 * unselects the old item and selects the new one, swapping their per-item triggers and font
 * sheets, and the action button fires the set triggers. Subclasses read selected_item after
 * calling base.Loop to add left/right editing.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.JsonHelper;

using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Assets;


namespace aldeTor.GameObjects
{
	public class SimpleTextMenuItem
	{
		/// <summary>
		/// Copies all four fields from src.
		/// </summary>
		public void Set(SimpleTextMenuItem src)
		{
			item = src.item;
			set_trigger = src.set_trigger;
			select_trigger = src.select_trigger;
			unselect_trigger = src.unselect_trigger;
		}
		
		public string item;
		public string set_trigger;
		public string select_trigger;
		public string unselect_trigger;
	}
			
	public class SimpleTextMenuLayoutObject : LayoutObject
	{
		public SimpleTextMenuItem[] menu_items = new SimpleTextMenuItem[16];
		public string selected_fontsheet;
		public string unselected_fontsheet;
		public int selected_item;
		/// <summary>
		/// -1 means nothing has been selected yet, so the first selection skips the shared
		/// select_trigger.
		/// </summary>
		public int prev_selected_item = -1;
		public int item_count = 0;
		public string select_trigger = "menu_select";
		public string set_trigger = "menu_set";
		/// <summary>
		/// When set, input is handled only while this trigger is on.
		/// </summary>
		public string active_trigger;
		public bool back_on_escape = false;
		
		void UnSelectMenuItem(int index)
		{
			if (index < 0 || index > item_count)
			{
				return;
			}
			SimpleTextMenuItem mi = menu_items[index];
				
			Engine.triggers.ClearTrigger(mi.select_trigger);
			Engine.triggers.SetTrigger(mi.unselect_trigger);
			
			TextObject t = null; FindKid<TextObject>(mi.item, ref t, 0);
			if (t == null)
			{
				return;
			}
			t.SetFontSheet(unselected_fontsheet);
		}
		
		void SelectMenuItem(int index)
		{
			if (index < 0 || index > item_count)
			{
				return;
			}
			
			// The shared select trigger fires only on moves after the first, so it does not fire
			// when the menu opens.
			if (prev_selected_item != -1)
			{
				Engine.triggers.SetTrigger(select_trigger);
			}
			
			SimpleTextMenuItem mi = menu_items[index];
			Engine.triggers.ClearTrigger(mi.unselect_trigger);
			Engine.triggers.SetTrigger(mi.select_trigger);
			
			TextObject t = null; FindKid<TextObject>(mi.item, ref t, 0);
			if (t == null)
			{
				return;
			}
			t.SetFontSheet(selected_fontsheet);
		}
		
		void SetMenuItem(int index)
		{
			if (index < 0 || index > item_count)
			{
				return;
			}
			
			// the set trigger
			Engine.triggers.SetTrigger(set_trigger);
			
			// it goes either to a set trigger, or to the text name
			SimpleTextMenuItem mi = menu_items[index];
			// Example: an item named start with no set_trigger fires the menu_set and start
			// triggers.
			if (!string.IsNullOrEmpty(mi.set_trigger))
			{
				Engine.triggers.SetTrigger(mi.set_trigger);
			}
			else
			{
				Engine.triggers.SetTrigger(mi.item);
			}
		}
		
		void AutoAddTextItems()
		{
			TextObject t = null;
			// Adds kids by rising index and stops at the first index where FindKid finds no
			// TextObject.
			while (FindKid<TextObject>(item_count, ref t))
			{
				menu_items[item_count] = new SimpleTextMenuItem();
				menu_items[item_count].item = t.name;
				item_count++;
			}
		}
			
		public override void Loop(uint time_delta)
		{
			// Runs while item_count is 0, so a menu that finds no items repeats this search every
			// frame.
			if (item_count == 0)
			{
				for (int i = 0;i < menu_items.GetLength(0);++i)
				{
					if (menu_items[i] == null)
					{
						break;
					}
					item_count++;
				}
				if (item_count == 0)
				{
					AutoAddTextItems();
				}
			}
			
			base.Loop(time_delta);
			
			// my actions
			if (!string.IsNullOrEmpty(active_trigger) && !Engine.triggers.CheckTrigger(active_trigger))
			{
				return;
			}
			if (item_count <= 0)
			{
				return;
			}
			
			Input.PlayerInputRecord p = Engine.input.game_input.player_input[0];
			
			// down all the way
			if (p.down.pressed > 0)
			{
				selected_item++;
			}
			
			// up all the way
			if (p.up.pressed > 0)
			{
				selected_item--;
			}
			
			// clamp it
			selected_item = Math.Max(0, selected_item);
			selected_item = Math.Min(selected_item, item_count-1);
			
			// unselect
			if (selected_item != prev_selected_item)
			{
				// On the first frame prev_selected_item is -1, so UnSelectMenuItem returns at its
				// range check.
				UnSelectMenuItem(prev_selected_item);
				SelectMenuItem(selected_item);
			}
			prev_selected_item = selected_item;
			
			if (p.action.pressed > 0)
			{
				SetMenuItem(selected_item);
			}
			
			// Pause acts as a shortcut that activates every item named back or next.
			if (back_on_escape && Engine.input.game_input.player_input[0].pause.pressed > 0)
			{
				for (int x = 0;x < item_count;++x)
				{
					if (menu_items[x] == null)
					{
						break;
					}
					if (menu_items[x].item.Equals("back") || menu_items[x].item.Equals("next"))
					{
						SetMenuItem(x);
					}
				}
			}
		}
		
		public SimpleTextMenuLayoutObject()
		{
			// Pause acts as back only on the sdl platform.
			if (Engine.platform.Equals("sdl"))
			{
				back_on_escape = true;
			}
			else
			{
				back_on_escape = false;
			}
		}
	}
}
