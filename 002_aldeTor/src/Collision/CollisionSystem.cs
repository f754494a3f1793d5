/*
 * Keeps named groups of collision object ids and a list of callbacks, each tied to a pair of group
 * names. Objects are filed by their collision_group, and callbacks are registered with a priority
 * and get back an id used to remove them. Loop sorts the callbacks when they have changed, then
 * for each one tests the active objects either within one group or across two. Each hit becomes a
 * CollisionData passed to the callback's delegate. If a callback kills or deactivates the current
 * first object, its remaining tests are skipped.
 */
using System;
using System.Collections.Generic;

using aldeTor.GameObjects;
using aldeTor.Mathematics;

namespace aldeTor.Collision {
	public class CollisionSystem {
		/// <summary>
		/// Created lazily by name on the first Add of an object in that group;
		/// Remove(CollisionObject) only takes the id out, so an emptied group stays here.
		/// </summary>
		public	Dictionary<string, CollisionGroup>		groups;
		/// <summary>
		/// Id lookup used by Remove(uint); the list below holds the same callbacks in the order
		/// Loop runs them.
		/// </summary>
		public	Dictionary<uint, CollisionCallback>		callbacks_by_id;
		public	List<CollisionCallback>					callbacks;
		/// <summary>
		/// Used by the three-argument Add; since the comparer runs higher values first, a callback
		/// at 150 runs before one at this default of 100.
		/// </summary>
		public	int										default_callback_priority;
		/// <summary>
		/// Starts at 1 and goes up by one per Add, so ids are never reused by this class.
		/// </summary>
		private	uint									next_callback_id;
		/// <summary>
		/// Set by Add and Remove so the next Loop re-sorts the list before running it.
		/// </summary>
		private	bool									sort_callbacks;
		// this is here for optimization purposes, so this doesn't get reallocated every time we sort the list. Otherwise, it's completely useless.  We might not even need it at all. For now to stop the sorting from allocating a ton of garbage it is here.
		private	CollisionCallbackComparer				callback_comparer;

		public CollisionSystem() {
			next_callback_id				= 1;
			this.groups						= new Dictionary<string, CollisionGroup>();
			this.callbacks					= new List<CollisionCallback>();
			this.callbacks_by_id			= new Dictionary<uint, CollisionCallback>();
			this.default_callback_priority	= 100;
			this.callback_comparer			= new CollisionCallbackComparer();
		}

		public void Add(CollisionObject obj) {
			CollisionGroup				collision_group;

			// If we don't want to collide, we don't have to add anything
			if (obj.collision_group == null) {
				return;
			}

			if (!this.groups.TryGetValue(obj.collision_group, out collision_group)) {
				collision_group							= new CollisionGroup(obj.collision_group);
				this.groups[obj.collision_group]		= collision_group;
			}

			// Adding the same object twice stores its id twice.
			this.groups[obj.collision_group].Add(obj);
		}

		public void Remove(CollisionObject obj) {
			CollisionGroup				collision_group;

			// If we don't want to collide, we don't have to remove anything
			if (obj.collision_group == null) {
				return;
			}

			// An object whose group was never created has nothing to remove.
			if (!this.groups.TryGetValue(obj.collision_group, out collision_group)) {
				return;
			}

			collision_group.Remove(obj);
		}

		/// <summary>
		/// Registers a handler and returns its id; on a fresh system the first call returns 1.
		/// Equal group names make it a same-group callback, and a null group_a throws on the Equals
		/// call.
		/// </summary>
		public uint Add(int priority, string group_a, string group_b, CollisionCallbackDelegate callback_delegate) {
			CollisionCallback			new_callback;

			new_callback				= new CollisionCallback();
			new_callback.group_a		= group_a;
			new_callback.group_b		= group_b;
			if (group_a.Equals(group_b)) {
				new_callback.inter_group = true;
			}
			new_callback.callback		= callback_delegate;
			new_callback.priority		= priority;
			new_callback.id				= this.next_callback_id;
			this.next_callback_id++;

			this.callbacks_by_id[new_callback.id]	= new_callback;

			this.callbacks.Add(new_callback);
			this.sort_callbacks			= true;

			return new_callback.id;
		}

		public uint Add(string group_a, string group_b, CollisionCallbackDelegate callback_delegate) {
			return this.Add(this.default_callback_priority, group_a, group_b, callback_delegate);
		}

		/// <summary>
		/// Unknown ids are ignored; the callback is removed from both the lookup and the run list.
		/// </summary>
		public void Remove(uint callback_id) {
			CollisionCallback			callback	= null;

			if (!this.callbacks_by_id.TryGetValue(callback_id, out callback)) {
				return;
			}

			this.callbacks_by_id.Remove(callback_id);
			this.callbacks.Remove(callback);

			this.sort_callbacks			= true;
		}

		// Tests box against box, and box collection against box in either order.
		private bool CollisionTestObjs(CollisionObject colobj_a, CollisionObject colobj_b) {
			if (colobj_a is CollisionBoxObject && colobj_b is CollisionBoxObject) {
				CollisionBoxObject cbobj_a	= (CollisionBoxObject)colobj_a;
				CollisionBoxObject cbobj_b	= (CollisionBoxObject)colobj_b;
				if (cbobj_a.test2d != cbobj_b.test2d) {
					return false;
				}
				if (cbobj_a.test2d) {
					return CollisionRect.CollisionTest2D(cbobj_a.rect, cbobj_b.rect);
				} else {
					return CollisionRect.CollisionTest(cbobj_a.rect, cbobj_b.rect);
				}
			} else if (colobj_a is CollisionBoxCollectionObject && colobj_b is CollisionBoxObject) {
				CollisionBoxCollectionObject	cbcobj_a;
				CollisionBoxObject				cbobj_b;
				bool							test		= false;

				cbcobj_a	= (CollisionBoxCollectionObject)colobj_a;
				cbobj_b		= (CollisionBoxObject)colobj_b;

				// break at first positive collision
				foreach (KeyValuePair<string, CollisionBoxCollectionItem> pair in cbcobj_a.collection) {
					CollisionBoxCollectionItem item	= pair.Value;

					if (item.test2d != cbobj_b.test2d) {
						continue;
					}

					if (item.test2d) {
						test	= CollisionRect.CollisionTest2D(item.rect, cbobj_b.rect);
					} else {
						test	= CollisionRect.CollisionTest(item.rect, cbobj_b.rect);
					}

					if (test) {
						break;
					}
				}

				return test;
			} else if (colobj_a is CollisionBoxObject && colobj_b is CollisionBoxCollectionObject) {
				// Swaps the arguments so the collection branch above handles this order too.
				return this.CollisionTestObjs(colobj_b, colobj_a);
			}

			return false;
		}

		/// <summary>
		/// Tests each unordered pair inside one group once. With ids [A, B, C] the pairs are A-B,
		/// A-C and B-C, never an object against itself. Object a is looked up once per outer step,
		/// and its parent game object only on its first hit, then reused for later hits in that
		/// step. Count is read on every pass, so ids added or removed by a callback change the
		/// loops at once.
		/// </summary>
		public void CollisionTestGroup(string group_name, CollisionCallback callback){
			int					i;
			int					j;
			CollisionGroup		collision_group_a		= null;
			GameObject			game_object_a			= null;
			GameObject			game_object_b			= null;
			CollisionObject		collision_object_a		= null;
			CollisionObject		collision_object_b		= null;

			if (!this.groups.TryGetValue(group_name, out collision_group_a)) {
				return;
			}

			for (i = 0; i < collision_group_a.object_ids.Count; i++) {
				if (!GameObject.FindObject<CollisionObject>(collision_group_a.object_ids[i], ref collision_object_a)) {
					continue;
				}

				game_object_a			= null;

				if (collision_object_a.active) {
					for (j = i + 1; j < collision_group_a.object_ids.Count; j++) {
						if (	GameObject.FindObject<CollisionObject>(collision_group_a.object_ids[j], ref collision_object_b) &&
								collision_object_b.active &&
								this.CollisionTestObjs(collision_object_a, collision_object_b)) {
							if (game_object_a == null) {
								GameObject.FindObject<GameObject>(collision_object_a.parent_id, ref game_object_a);
							}
							GameObject.FindObject<GameObject>(collision_object_b.parent_id, ref game_object_b);

							CollisionData	collision_data		= new CollisionData(game_object_a, collision_object_a, game_object_b, collision_object_b);

							callback.callback(collision_data);

							// If we destroyed the object exit the loop
							if (collision_object_a.dead || !collision_object_a.active) {
								// Pushing j to Count ends the inner loop so no more pairs are
								// tested for an object that is now dead or inactive.
								j = collision_group_a.object_ids.Count;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Tests every object of the first group against every object of the second, so groups of 2
		/// and 3 objects give up to 6 tests. Both groups must exist or nothing runs, and group a's
		/// objects always fill the a side of CollisionData.
		/// </summary>
		public void CollisionTestGroups(string group_name_a, string group_name_b, CollisionCallback callback){
			CollisionGroup		collision_group_a		= null;
			CollisionGroup		collision_group_b		= null;
			GameObject			game_object_a			= null;
			GameObject			game_object_b			= null;
			CollisionObject		collision_object_a		= null;
			CollisionObject		collision_object_b		= null;

			if (!this.groups.TryGetValue(group_name_a, out collision_group_a)) {
				return;
			}

			if (!this.groups.TryGetValue(group_name_b, out collision_group_b)) {
				return;
			}

			for (int i = 0; i < collision_group_a.object_ids.Count; i++) {
				if (!GameObject.FindObject<CollisionObject>(collision_group_a.object_ids[i], ref collision_object_a)) {
					continue;
				}

				game_object_a			= null;

				if (collision_object_a.active) {
					for (int j = 0; j < collision_group_b.object_ids.Count; j++) {
						// Retrieve B  ojbect
						if (	GameObject.FindObject<CollisionObject>(collision_group_b.object_ids[j], ref collision_object_b) &&
								collision_object_b.active &&
								this.CollisionTestObjs(collision_object_a, collision_object_b)) {
							if (game_object_a == null) {
								GameObject.FindObject<GameObject>(collision_object_a.parent_id, ref game_object_a);
							}
							GameObject.FindObject<GameObject>(collision_object_b.parent_id, ref game_object_b);

							CollisionData	collision_data		= new CollisionData(game_object_a, collision_object_a, game_object_b, collision_object_b);

							callback.callback(collision_data);

							// If we destroyed the object exit the loop
							if (collision_object_a.dead || !collision_object_a.active) {
								j = collision_group_b.object_ids.Count;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the callbacks in priority order. callback_count is taken before the pass, so
		/// callbacks added during it wait for the next Loop; the second bound stops at the current
		/// Count if callbacks are removed, for example 3 callbacks with one removed ends after
		/// index 1.
		/// </summary>
		public void Loop(uint time_delta) {
			if (this.sort_callbacks) {
				this.callbacks.Sort(this.callback_comparer);
			}

			int callback_count	= this.callbacks.Count;
			for (int i = 0; i < callback_count && i < this.callbacks.Count; i++) {
				CollisionCallback callback	= this.callbacks[i];
				if (callback.inter_group) {
					this.CollisionTestGroup(callback.group_a, callback);
				} else {
					this.CollisionTestGroups(callback.group_a, callback.group_b, callback);
				}
			}
		}
	}
}
