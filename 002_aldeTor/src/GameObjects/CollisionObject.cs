/*
 * Collision shapes attached to game objects: a base class that registers with the engine's
 * collision system under a group name, a single box and a named set of boxes. Boxes are copied
 * from assets into base_rect, optionally flipped, and then placed around a center. The center
 * comes from the object's own transform or, with use_parent_pos, from its parent. The boxes are
 * recomputed on the first update and on every Loop unless static_position is set. PointTest checks
 * containment with inclusive bounds and ignores z when test2d is set.
 */
using System.Collections.Generic;
using aldeTor.Mathematics;
using aldeTor.Collision;
using aldeTor.Assets;
using aldeTor.GameObjects;


namespace aldeTor.GameObjects
{
	public class CollisionObject : GameObject
	{
		private string cgroup;
		/// <summary>
		/// Changing the group removes the object and adds it again, so the collision system files
		/// it under the new name.
		/// </summary>
		public string collision_group
		{
			get
			{
				return cgroup;
			}
			set
			{
				Engine.collision.Remove(this);
				cgroup = value;
				Engine.collision.Add(this);
			}
		}

		public bool active;

		public CollisionObject() : base()
		{
			// Assigning through the property rather than the field registers every new collision
			// object under the "default" group.
			collision_group = "default";
			active = true;
		}

		public override void Dispose()
		{
			// Deactivating before removal keeps the object from reporting hits while it is torn
			// down.
			active = false;
			Engine.collision.Remove(this);
		}
	}

	public class CollisionBoxObject : CollisionObject
	{
		public CollisionRect base_rect;
		public CollisionRect rect;
		public bool test2d;
		public bool use_parent_pos;

		private Mat4x4 mat;
		private Vec3 center;

		public bool static_position;

		public CollisionBoxObject() : base()
		{
			base_rect = new CollisionRect();
			rect = new CollisionRect();
			mat = new Mat4x4();
			center = new Vec3();
		}

		public bool SetFromAsset(string asset_name)
		{
			CollisionBoxAsset box = null;
			// A failed lookup leaves box null, so the overload below returns false.
			Engine.assets.Find<CollisionBoxAsset>(asset_name, ref box);
			return SetFromAsset(box);
		}

		public bool SetFromAsset(uint asset_id)
		{
			CollisionBoxAsset box = null;
			Asset.Find<CollisionBoxAsset>(asset_id, ref box);
			return SetFromAsset(box);
		}

		public bool SetFromAsset(CollisionBoxAsset asset)
		{
			return SetFromAsset(asset, false, false, false);
		}

		public bool SetFromAsset(CollisionBoxAsset asset, bool flip_x, bool flip_y, bool flip_z)
		{
			if (asset == null) return false;

			// The asset's rect is copied into base_rect, and the flip is then applied to that
			// copy.
			asset.rect.Copy(base_rect);

			base_rect.Flip(flip_x, flip_y, flip_z);

			test2d = asset.test2d;

			// The placed rect is rebuilt at once, so it is valid before the next Loop.
			UpdateRect();

			return true;
		}

		public void UpdateRect()
		{
			if (use_parent_pos)
			{
				GameObject parent_obj = null;
				GameObject.FindObject<GameObject>(parent_id, ref parent_obj);

				// A RenderObject parent supplies its center directly and passes on its
				// static_position flag; this path returns early and skips the matrix.
				if (parent_obj is RenderObject)
				{
					rect.Set(base_rect, ((RenderObject)parent_obj).center);
					static_position = ((RenderObject)parent_obj).static_position;
					return;
				}
				else
				{
					// Other parents give a full transform. If the parent is not found, mat keeps
					// its previous contents.
					if (parent_obj != null) parent_obj.BuildTransform(ref mat);
				}
			}
			else
			{
				BuildTransform(ref mat);
			}

			// Only the translation of the matrix is used; rotation and scale do not change the
			// box.
			mat.CopyTrans(center);
			rect.Set(base_rect, center);
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			// The rect is always placed on the first update, then on every later one unless the
			// position is static.
			if (updates == 1 || static_position == false) UpdateRect();
		}

		public bool PointTest(Vec3 point)
		{
			// Bounds are inclusive, so a point exactly on an edge counts as inside.
			if (point.x > rect.right || point.x < rect.left) return false;
			if (point.y > rect.top || point.y < rect.bottom) return false;
			if (test2d == false)
			{
				if (point.z > rect.front || point.z < rect.back) return false;
			}

			return true;
		}
	}

	//This type of object can't be added into the scene. Has to be a child of other objects.
	public class CollisionBoxCollectionItem
	{
		public CollisionRect base_rect;
		public CollisionRect rect;
		public bool test2d;
		public bool active;

		/// <summary>
		/// Items start active, so a freshly added box takes part in PointTest at once.
		/// </summary>
		public CollisionBoxCollectionItem()
		{
			base_rect = new CollisionRect();
			rect = new CollisionRect();
			active = true;
		}

		public bool SetFromAsset(string box, CollisionBoxAsset asset)
		{
			return SetFromAsset(box, asset, false, false, false);
		}

		public bool SetFromAsset(string box, CollisionBoxAsset asset, bool flip_x, bool flip_y, bool flip_z)
		{
			if (asset == null) return false;

			asset.rect.Copy(base_rect);

			base_rect.Flip(flip_x, flip_y, flip_z);

			test2d = asset.test2d;

			return true;
		}

		/// <summary>
		/// The item has no transform of its own; the owning collection passes in the center.
		/// </summary>
		public void UpdateRect(Vec3 center)
		{
			rect.Set(base_rect, center);
		}

		public bool PointTest(Vec3 point)
		{
			if (point.x > rect.right || point.x < rect.left) return false;
			if (point.y > rect.top || point.y < rect.bottom) return false;
			if (test2d == false)
			{
				if (point.z > rect.front || point.z < rect.back) return false;
			}

			return true;
		}
	}

	public class CollisionBoxCollectionObject : CollisionObject
	{
		/// <summary>
		/// Boxes are keyed by name. Items are only deactivated, never removed, so stale names stay
		/// in the dictionary.
		/// </summary>
		public Dictionary<string, CollisionBoxCollectionItem> collection;
		public bool use_parent_pos;

		private Mat4x4 mat;
		private Vec3 center;

		public bool static_position;

		public CollisionBoxCollectionObject() : base()
		{
			collection = new Dictionary<string, CollisionBoxCollectionItem>();

			mat = new Mat4x4();
			center = new Vec3();
		}

		public bool SetFromAsset(string box, string asset_name)
		{
			CollisionBoxAsset asset = null;
			Engine.assets.Find<CollisionBoxAsset>(asset_name, ref asset);
			return SetFromAsset(box, asset);
		}

		public bool SetFromAsset(string box, uint asset_id)
		{
			CollisionBoxAsset asset = null;
			Asset.Find<CollisionBoxAsset>(asset_id, ref asset);
			return SetFromAsset(box, asset);
		}

		public bool SetFromAsset(string box, CollisionBoxAsset asset)
		{
			return SetFromAsset(box, asset, false, false, false);
		}

		public bool SetFromAsset(string box, CollisionBoxAsset asset, bool flip_x, bool flip_y, bool flip_z)
		{
			if (asset == null) return false;

			CollisionBoxCollectionItem col_box = null;
			// A box name not yet present gets a new item.
			if (collection.TryGetValue(box, out col_box) == false)
			{
				col_box = new CollisionBoxCollectionItem();
				collection[box] = col_box;
			}

			asset.rect.Copy(collection[box].base_rect);
			collection[box].test2d = asset.test2d;
			collection[box].base_rect.Flip(flip_x, flip_y, flip_z);
			// The box is placed with the last center computed by UpdateRects; before the first
			// update that center is the default-constructed vector.
			collection[box].UpdateRect(center);

			return true;
		}

		public bool SetFromAsset(string asset_name)
		{
			CollisionBoxCollectionAsset asset = null;
			Engine.assets.Find<CollisionBoxCollectionAsset>(asset_name, ref asset);
			return SetFromAsset(asset);
		}

		public bool SetFromAsset(uint asset_id)
		{
			CollisionBoxCollectionAsset asset = null;
			Asset.Find<CollisionBoxCollectionAsset>(asset_id, ref asset);
			return SetFromAsset(asset);
		}

		public bool SetFromAsset(CollisionBoxCollectionAsset asset)
		{
			return SetFromAsset(asset, false, false, false);
		}

		/// <summary>
		/// The boxes named in the asset are created or updated and activated; any other existing
		/// box is deactivated by the second loop.
		/// </summary>
		public bool SetFromAsset(CollisionBoxCollectionAsset asset, bool flip_x, bool flip_y, bool flip_z)
		{
			if (asset == null) return false;

			foreach (var asset_box in asset.collection)
			{
				string box_name = asset_box.Key;
				CollisionRect rect = asset_box.Value;

				CollisionBoxCollectionItem col_box = null;
				if (collection.TryGetValue(box_name, out col_box) == false)
				{
					col_box = new CollisionBoxCollectionItem();
					collection[box_name] = col_box;
				}

				// test2d is set once for the whole asset and applies to every box in it.
				collection[box_name].test2d = asset.test2d;
				collection[box_name].active = true;
				rect.Copy(collection[box_name].base_rect);
				collection[box_name].base_rect.Flip(flip_x, flip_y, flip_z);
				collection[box_name].UpdateRect(center);
			}

			//Make sure no extra boxes are left over
			foreach (var col_box in collection)
			{
				if (asset.collection.ContainsKey(col_box.Key) == false) col_box.Value.active = false;
			}

			return true;
		}

		/// <summary>
		/// The boxes for one sprite frame are found by the sprite image's column, then its row. The
		/// x and y flips follow the sprite, and z is never flipped. It returns false when the frame
		/// has no boxes.
		/// </summary>
		public bool SetFromAsset(SpriteImage sprite_image, SpriteCollisionBoxCollectionAsset asset)
		{
			bool rval = false;
			if (asset == null || sprite_image == null) return false;

			SpriteCollisionBoxes col_boxes = null;
			SpriteColboxesByRow row = null;
			asset.col.TryGetValue(sprite_image.colomn, out row);
			if (row != null) row.row.TryGetValue(sprite_image.row, out col_boxes);

			if (col_boxes != null)
			{
				foreach (var asset_box in col_boxes.collection)
				{
					string box_name = asset_box.Key;
					CollisionRect rect = asset_box.Value;

					CollisionBoxCollectionItem col_box = null;
					if (collection.TryGetValue(box_name, out col_box) == false)
					{
						col_box = new CollisionBoxCollectionItem();
						collection[box_name] = col_box;
					}

					collection[box_name].test2d = asset.test2d;
					collection[box_name].active = true;
					rect.Copy(collection[box_name].base_rect);
					collection[box_name].base_rect.Flip(sprite_image.flip_x, sprite_image.flip_y, false);
					collection[box_name].UpdateRect(center);
				}
				rval = true;
			}

			//Make sure no extra boxes are left over
			foreach (var col_box in collection)
			{
				// When the frame has no boxes, col_boxes is null and every box is deactivated.
				if (col_boxes == null || col_boxes.collection.ContainsKey(col_box.Key) == false) col_box.Value.active = false;
			}

			return rval;
		}

		public bool SetActive(string box, bool active)
		{
			CollisionBoxCollectionItem col_box = null;
			// An unknown box name returns false and changes nothing.
			if (collection.TryGetValue(box, out col_box) == false) return false;

			col_box.active = active;

			return true;
		}

		public bool SetActive(bool active)
		{
			foreach (var col_box in collection)
			{
				col_box.Value.active = active;
			}

			return true;
		}

		public void UpdateRects()
		{
			if (use_parent_pos)
			{
				GameObject parent_obj = null;
				GameObject.FindObject<GameObject>(parent_id, ref parent_obj);

				if (parent_obj is RenderObject)
				{
					static_position = ((RenderObject)parent_obj).static_position;
					// A RenderObject parent's center becomes the matrix translation, so both paths
					// end at the same center extraction below.
					mat.Trans(((RenderObject)parent_obj).center);
				}
				else
				{
					if (parent_obj != null) parent_obj.BuildTransform(ref mat);
				}
			}
			else
			{
				BuildTransform(ref mat);
			}

			// One center, taken from the matrix, is shared by every box in the collection.
			center.Set(mat);

			foreach (var col_box in collection)
			{
				col_box.Value.UpdateRect(center);
			}
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			if (updates == 1 || static_position == false) UpdateRects();
		}

		/// <summary>
		/// Inactive boxes are skipped. It returns true on the first hit and false if no active box
		/// contains the point.
		/// </summary>
		public bool PointTest(Vec3 point)
		{
			bool rval = false;
			foreach (var col_box in collection)
			{
				if (col_box.Value.active)
				{
					rval = col_box.Value.PointTest(point);
					if (rval == true) break;
				}
			}
			return rval;
		}
	}

}
