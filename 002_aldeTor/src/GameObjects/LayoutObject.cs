/*
 * Builds a tree of game objects from a layout asset the first time this object loops. Create looks
 * up the asset and the entry named by item. Each entry is created from its ObjectType through
 * reflection, gets its fields from key-value pairs, gets attachment, transform and script
 * children, and then has its sub-items built recursively. An entry whose type is Layout is
 * expanded straight into this object rather than nested.
 */
using System;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	public class LayoutObject : GameObject
	{
		public string layout;
		public string item;
		public string render_layer;
		public bool created;

		public LayoutAsset layout_asset;

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			// created becomes true only when Create succeeds, so a missing asset or item is
			// retried on every Loop.
			if (created == false) Create();
		}

		/// <summary>
		/// Any null argument skips its child. The attachment ties item to parent, the transform
		/// child offsets it by trans, and the script child runs script.
		/// </summary>
		public void AddKids(GameObject parent, GameObject item, Vec3 trans, string script)
		{
			if (parent != null)
			{
				AttachmentObject attach = null;
				item.CreateKid<AttachmentObject>(ref attach, 0);
				attach.target_id = parent.id;
			}

			if (trans != null)
			{
				TransformObject trans_obj = null;
				item.CreateKid<TransformObject>(ref trans_obj, 0);
				trans_obj.mat.Trans(trans);
			}

			if (script != null)
			{
				ScriptObject scr_obj = null;
				item.CreateKid<ScriptObject>(ref scr_obj, 0);
				scr_obj.SetScript(script);
			}
		}

		public bool CreateLayoutItem(GameObject parent, LayoutItem layout_item, out GameObject item)
		{
			item = null;

			if (layout_asset == null) return false;
			if (layout_item == null) return false;
			if (String.IsNullOrEmpty(layout_item.ObjectType)) return false;

			// Type names follow the pattern aldeTor.GameObjects.<ObjectType>Object, so "Point"
			// becomes PointLightObject only if such a class exists.
			Type obj_type = ObjHelpers.GetType("aldeTor.GameObjects." + layout_item.ObjectType + "Object");
			if (obj_type == null) return false;

			System.Object item_obj = Activator.CreateInstance(obj_type);
			// Types that exist but are not GameObjects are rejected.
			if (item_obj == null || (item_obj is GameObject) == false) return false;

			item = (GameObject)item_obj;

			item.name = layout_item.name;

			parent.AddKid(item, 0);

			ObjHelpers.KeyValuePairsToObjFields(layout_item.ObjectFields, item);

			// This runs after the asset's fields, so every item takes the layout's render_layer
			// even if its fields named another.
			ObjHelpers.SetFieldByString(item, "render_layer", render_layer);

			// A nested Layout item is marked created so its own Loop does not build it a second
			// time.
			if (layout_item.ObjectType.Equals("Layout")) ObjHelpers.SetFieldByString(item, "created", "true");

			return true;
		}

		public bool CreateSubItems(GameObject parent, string item_name)
		{
			LayoutItem layout_item;
			if (layout_asset.items.TryGetValue(item_name, out layout_item) == false) return false;

			return CreateSubItems(parent, layout_item);
		}

		public bool CreateSubItems(GameObject parent, LayoutItem layout_item)
		{
			if (layout_asset == null) return false;
			if (layout_item == null) return false;

			foreach (var kvp in layout_item.subitems)
			{
				GameObject item = null;
				LayoutItem subitem_layout;
				// Missing or failing sub-items are skipped. The method still returns true once the
				// loop ends.
				if (layout_asset.items.TryGetValue(kvp.Key, out subitem_layout) == false) continue;
				if (CreateLayoutItem(parent, subitem_layout, out item) == false) continue;

				// The placement stored in the parent's sub-item entry attaches the item to that
				// parent. The item's own trans and script are added without an attachment.
				AddKids(parent, item, kvp.Value.trans, kvp.Value.script);
				AddKids(null, item, subitem_layout.trans, subitem_layout.script);

				CreateSubItems(item, subitem_layout);
			}

			return true;
		}

		public bool Create()
		{
			if (layout_asset == null) Engine.assets.Find<LayoutAsset>(layout, ref layout_asset);
			if (layout_asset == null) return false;

			bool rval;
			GameObject item;

			LayoutItem layout_item;
			if (layout_asset.items.TryGetValue(this.item, out layout_item) == false) return false;

			//Special case the "Layout" object so it doesn't get wrapped by another layout object
			if (layout_item.ObjectType.Equals("Layout"))
			{
				AddKids(null, this, layout_item.trans, layout_item.script);
				rval = CreateSubItems(this, layout_item);
			}
			else
			{
				rval = CreateLayoutItem(this, layout_item, out item);
				if (rval)
				{
					AddKids(this, item, layout_item.trans, layout_item.script);
					CreateSubItems(item, layout_item);
				}
			}

			created = rval;

			return rval;
		}

	}
}
