using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	/**
	 * Abstract Game Object.  By itself does nothing.
	 * Must be subclassed to provide rendering, physics, etc.
	 */
	public class GameObject
	{
		/// <summary>
		/// Ids start at 1, because next_id is bumped before use; 0 is never handed out, so
		/// FindObject(0) fails unless something else is registered there.
		/// </summary>
		public GameObject()
		{
			this.dead = false;
			this.kids = new List<GameObject>();
			this.dead_kids = new List<GameObject>();
			this.name = "";
			next_id += 1;
			if(objects_by_id == null)
			{
				objects_by_id = new Dictionary<uint, GameObject>();
			}
			this.id = next_id;
			objects_by_id[this.id] = this;
			this.have_kids = false;
		}
		
		// update count (for debugging)
		public static uint dbg_update_calls_last_frame = 0;
		
		// id of the parent object
		public uint parent_id = 0;
		
		// count of how many times we've been updated
		public uint updates = 0;
		
		// milliseconds of updating
		public uint total_time = 0;
		
		// our id
		public uint id;
		
		// our (authored) name
		public string name;
		
		// do we have kids?
		protected bool have_kids;
		
		// kids
		protected List<GameObject> kids;
		
		// do we have dead kids?
		protected bool have_dead_kids;
		
		// dead kids
		private List<GameObject> dead_kids;
		
		// clock to base time delta on (e.g. for pausing game-clock).  null: use parent clock.
		public string clock;
		
		/**
		 * Whether this object is dead/dormant or active
		 */
		public bool dead = false;
		
		/* static */
		private static uint next_id = 0;
		/// <summary>
		/// Shared by every GameObject and filled by the constructor; only Kill removes an entry, so
		/// an object never killed stays reachable by id.
		/// </summary>
		private static Dictionary<uint, GameObject> objects_by_id = null;
		
		/**
		 * Kill this object (destroy all kids, not garbage collectible);
		 * Call to take an object out of the scene for good.
		 */
		public void Kill()
		{
			// Kill is idempotent: a second call returns before Dispose runs again or the kids are
			// walked again.
			if(this.dead == true)
			{
				return;
			}
			// Dispose runs while dead is still false, so overrides see the object as live.
			this.Dispose();
			this.dead = true;
			
			if(this.have_kids == true)
			{
				//remove all kids
				foreach(GameObject kid in this.kids)
				{
					// Kids are killed but stay in the kids list; the parent's next KidsLoop or
					// ReapDeadKids is what drops them.
					kid.Kill();
				}
			}
			
			//we could call parent.removekid(this), but usually the parent just recreated itself.
			
			// remove ourselves from the objects_by_id table
			objects_by_id.Remove(this.id);
		}
		
		/**
		 * called by Kill before setting dead=true.  does not kill kids.  
		 */
		public virtual void Dispose()
		{
		}
		
		/**
		 * remove all dead kids
		 */
		private void ReapDeadKids()
		{
			// Kids are only queued in dead_kids during iteration and removed here afterwards, so
			// the kids list never changes under a running for-loop.
			if(this.have_dead_kids == false)
			{
				// no dead kids
				return;
			}
			
			foreach(GameObject kid in this.dead_kids)
			{
				this.kids.Remove(kid);
			}
			
			this.dead_kids.Clear();
			this.have_dead_kids = false;
			// Keeps have_kids in step with the list, because KidsLoop, FindKid and BuildTransform
			// use the flag to skip work.
			if(this.kids.Count <= 0)
			{
				this.have_kids = false;
			}
		}
		
		/* debugging */
		public static uint dbg_update_calls = 0;
		
		/**
		 * Called before loop, by parent, iterates kids, calls their loops.
		 */
		public void KidsLoop(uint time_delta)
		{
			//loop kids
			{
				// Kids use their own named clock when one is set; otherwise they inherit the delta
				// the parent was given, so pausing a clock pauses the whole subtree under it.
				GameObject kid;
				uint kid_time_delta;
				
				for(int cur_kid = 0; cur_kid < this.kids.Count; cur_kid++)
				{
					kid = kids[cur_kid];
					if(kid.dead == true)
					{
						this.RemoveKid(kid);
						continue;
					}
					
					// compute time delta (taking into account pausing, rewinding, etc)
					if(kid.clock != null)
					{
						kid_time_delta = Engine.clocks.GetLoopDelta(kid.clock);
					}
					else
					{
						kid_time_delta = time_delta;
					}
					
					//have kid's kids loop if it has kids.
					if(kid.have_kids == true)
					{
						// Grandchildren run before their parent's Loop, so a parent reads its
						// kids' transforms from this frame.
						kid.KidsLoop(kid_time_delta);
					}
					
					// A grandchild can kill this kid during its own loop; the second dead check
					// keeps Loop from running on a killed object.
					if(kid.dead == true)
					{
						//kid killed by it's kid.
						this.RemoveKid(kid);
						continue;
					}
					
					// Loop can add kids, and AddKid always appends, so new kids are visited later
					// in this same pass.
					kid.Loop(kid_time_delta);
				}
				
			}
			
			// remove any dead kids we have
			this.ReapDeadKids();
		}
		
		/**
		 * This method is call for every game object every frame.  Subclasses should put their functionality here.
		 * Update time_delta should indicate movement rate, animation rate, etc.
		 * 
		 */
		public virtual void Loop(uint time_delta)
		{
			// total_time is a uint millisecond sum and wraps after about 49.7 days of accumulated
			// delta.
			this.total_time += time_delta;
			this.updates += 1;
			dbg_update_calls += 1;
		}
		
		
		/**
		 * Add a child object
		 *
		 * @param link_index: insert before (or after if negative) ith object.
		 */
		public void AddKid(GameObject game_object, int link_index = -1)
		{
			// link_index is clamped to [-(Count+1), Count], and negatives count from the end: -1
			// with 3 kids gives index 3, the end.
			link_index = System.Math.Max(-(this.kids.Count+1), link_index);
			link_index = System.Math.Min(this.kids.Count, link_index);
			
			// parent_id is how AttachmentObject finds its parent; the parent is never held by
			// reference.
			game_object.parent_id = this.id;
			
			if(link_index<0)
			{
				link_index = link_index + this.kids.Count + 1;
			}
			
			//For now we ignore insertions
			link_index = kids.Count;
			
			// Every kid is appended here; the index computed above has no effect on where it goes.
			kids.Insert(link_index, game_object);
			this.have_kids = true;
		}
		
		
		/**
		 * delete a child
		 *
		 */
		public void RemoveKid(GameObject game_object)
		{
			// Removal is deferred until ReapDeadKids. Queuing the same kid twice is harmless,
			// because List.Remove only removes one occurrence.
			this.dead_kids.Add(game_object);
			this.have_dead_kids = true;
		}
		
		
		/**
		 * Create a child object linked into the game object tree.
		 *
		 * @param game_object: new object to be created.  Should be null.
		 * @param link_index: see AddKid
		 *
		 * example:
		 *   player.CreateKid<Particle>(ref particle, -1);
		 *
		 * returns false if not created, true on success.
		 */
		public bool CreateKid<T>(ref T game_object, int link_index = -1) where T : GameObject, new()
		{
			// Always creates a new object and always returns true; whatever game_object held
			// before is overwritten.
			game_object = new T();
			this.AddKid(game_object, link_index);
			
			return true;
		}


		/**
		 * Get a child object by name
		 * @param name: name to query; case-insensitive
		 * @param game_object:
		 *               game object is set to the object
		 *               queried object or null if object does not exist.
		 * @param max_depth: object will not search this deep in tree.
		 *                   negative number indicates infinite search depth.
		 *
		 * example:
		 *    # player must contain a weaponbone of type Bone[TransObj]
		 *    if(player.FindKid("weaponbone", ref weaponbone, -1))
		 *    {
		 *    	//get world space wepon position
		 *      weapon_pos = weaponbone.mat(key_pos=(0,0,0))
		 *    }
		 *
		 * @return true if the object was found
		 */
		public bool FindKid<T>(string name, ref T game_object, int max_depth = 0) where T : GameObject
		{
			// Breadth-first per level: all direct kids are checked before any subtree. A max_depth
			// of 0 still searches the direct kids; a negative value never reaches 0, so the search
			// has no depth limit.
			game_object = null;
			
			if(this.have_kids == false)
			{
				return false;
			}
			
			//	search for current kid
			for(int cur_kid = 0; cur_kid < this.kids.Count; cur_kid++)
			{
				if(this.kids[cur_kid].dead == true)
				{
					continue;
				}
				
				//check if right type
				if( (this.kids[cur_kid] is T) == false )
				{
					continue;
				}
				
				//check if right name
				if(name.Equals(this.kids[cur_kid].name, StringComparison.OrdinalIgnoreCase) == false)
				{
					continue;
				}
				
				//found it!
				game_object = (T)this.kids[cur_kid];
				return true;
				
			}
			
			//#check through entire tree
			// Subtrees of dead kids are still searched at this level; only the dead node itself is
			// skipped by name.
			if(max_depth >= 0)
			{
				max_depth -= 1;
				if(max_depth < 0)
				{
					return false;
				}
			}
			for(int cur_kid = 0; cur_kid < this.kids.Count; cur_kid++)
			{
				if(this.kids[cur_kid].FindKid<T>(name, ref game_object, max_depth) == true)
				{
					return true;
				}
			}
			
			return false;
		}
		
		
		/**
		 * Get a child by index
		 * @param index: index among the living kids of type T
		 * @param game_object:
		 *               game object is set to the object
		 *               queried object or null if object does not exist.
		 * @return: returns true if the ith object of type T that is a direct descendent of this game object was found.
		 *          We do not search recursively; for deep search use the FindKid(name, ...) version.
		 *          Returns false if object does not exist.
		 * @permanence: Do NOT save the returned pointer from iteration to iteration,
		 *    because the objects might be deleted between iterations.
		 *    Instead, save a string of the object.name fetched.
		 *    Then use find() or FindKid(string name) to retrieve a new pointer for that name.
		 *
		 *
		 */
		public bool FindKid<T>(int index, ref T game_object) where T : GameObject
		{
			game_object = null;
			
			if(this.have_kids == false)
			{
				return false;
			}
			
			for(int cur_kid = 0; cur_kid < this.kids.Count; cur_kid++)
			{
				if(this.kids[cur_kid].dead == true)
				{
					continue;
				}
				
				//check type
				if( (this.kids[cur_kid] is T) == false )
				{
					continue;
				}
				
				// index is zero-based over living kids of type T: index 0 returns the first match,
				// and a negative index also returns the first.
				index -= 1;
				if(index < 0)
				{
					game_object = (T)this.kids[cur_kid];
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Reused between calls to avoid allocating a matrix every frame; this makes BuildTransform
		/// non-reentrant on the same object.
		/// </summary>
		private aldeTor.Mathematics.Mat4x4 build_transform_scratch;
		
		/** Used to get extra of child objects transforms.
		 *
		 * This will walk the direct kids to find all transform objects.
		 * Equivalent model coordinates to world coordinates matrix.
		 * 
		 */
		public void BuildTransform(ref aldeTor.Mathematics.Mat4x4 result)
		{
			// With no TransformObject on this object and no transform kids, result is left
			// unchanged rather than reset, unless this object has no kids at all.
			bool first = true;
			if(result == null)
			{
				result = new aldeTor.Mathematics.Mat4x4();
			}
			if(this is TransformObject)
			{
				result.Set(((TransformObject)this).mat);
				first = false;
			}
			
			if(have_kids == false)
			{
				if(first == true)
				{
					result.Id();
				}
				return;
			}
			
			//accumulate non render object kids transforms
			//this includes attachment objects, particles,
			//boned animations, etc.
			for(int cur_kid = 0; cur_kid < this.kids.Count; cur_kid++)
			{
				// RenderObject kids are skipped, so sprites under a node never move it; only plain
				// transform kids such as attachments and velocity objects are combined.
				if( (this.kids[cur_kid] is TransformObject) && !(this.kids[cur_kid] is RenderObject))
				{
					if(first == true)
					{
						result.Set(((TransformObject)this.kids[cur_kid]).mat);
						first = false;
					}
					else
					{
						if(build_transform_scratch == null)
						{
							build_transform_scratch = new Mat4x4();
						}
						build_transform_scratch.Set(result);
						// Each further transform kid is multiplied onto the right of the running
						// result, in list order.
						build_transform_scratch.Mult(((TransformObject)this.kids[cur_kid]).mat, result);
					}
				}
			}
		}
		
		/**
		 * called when scene has trigger events that need handling.
		 * @trigger_name: trigger event name for current scene to run this frame.
		 */
		public void DoLocalTriggerEvent(string trigger_name, bool recurse_kids)
		{
			// Kids run their own subtree before their own script triggers, depth-first post-order.
			// This object's own triggers are never run here.
			GameObject kid;
			for(int cur_kid = 0; cur_kid < this.kids.Count; cur_kid++)
			{
				kid = this.kids[cur_kid];
				if(kid.dead == true)
				{
					continue;
				}
				
				if(recurse_kids == true)
				{
					kid.DoLocalTriggerEvent(trigger_name, recurse_kids);
				}
				
				if(kid is ScriptObject)
				{
					((ScriptObject)kid).DoTriggerEvents(trigger_name);
				}
			}
		}
		
		/**
		 * Searches for object by id.
		 * @user warning:
		 *    this does not check whether the object was really
		 *    supposed to be initialized.
		 *    It's the programs job to check if an object "exists"
		 *    maybe by initializing the id to 0, and then checkin if
		 *    not ==0.
		 *
		 * @api
		 */
		public static bool FindObject<T>(uint id, ref T game_object) where T : GameObject
		{
			GameObject object_found = null;
			game_object = null;
			// Killed objects are already out of the table, so the dead check only catches objects
			// flagged dead without going through Kill.
			if(objects_by_id.TryGetValue(id, out object_found))
			{
				if(!object_found.dead && (object_found is T))
				{
					game_object = (T)object_found;
					return true;
				}
			}
			return false;
		}
	}
}
