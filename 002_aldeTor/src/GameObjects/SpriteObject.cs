using System;
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Render;

namespace aldeTor.GameObjects
{
	/*
	 * Sprite Object uses a Sprite Sheet asset for a rectangular image and pivot.
	 * this is a 2D sprite class.
	 */
	
	public class SpriteObject : RenderObject
	{
		//######################
		//## public interface ##
		//######################
		
		//state
		
		//change the spritesheet for this spriteobject on the fly.
		public string spritesheet;
		
		/* spritesheet asset, null == not found yet. */
		public SpriteSheetAsset spritesheet_asset = null;
		
		/* pointer to current sprite frame; application optimization only
		 * not used by engine.
		 */
		public SpriteImage image;
		
		/**
		 * Init defaults
		 */
		public SpriteObject()
		{
			image = new SpriteImage();
		}
		
		/// <summary>
		/// Clearing the asset means a later Loop would look it up again by name.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			this.spritesheet_asset = null;
		}
		
		//public Interface
		/**
		 * This allows you to change sprites/meshes of objects in your scene,
		 * for example for transitions or HUD.
		 */
		public bool SetSpriteSheet(string spritesheet)
		{
			// A failed Find may still change spritesheet_asset through ref, so the null check
			// below is what decides success.
			Engine.assets.Find<SpriteSheetAsset>(
				spritesheet, ref this.spritesheet_asset
			);
			if(this.spritesheet_asset != null)
			{
				// cull_radius and the name are only updated when the lookup succeeds.
				this.cull_radius = spritesheet_asset.cull_radius;
				this.spritesheet = spritesheet;
				return true;
			}
			return false;
		}
		
		
		/**
		 * This allows dynamic creation of objects, at the expense of
		 * real-time loop speed.  if you know what you're doing, clear
		 * the state before using this method.
		 *
		 * this allows you to create spritesheet dynamically and
		 * change the spritesheet to render, if it's not to slow to
		 * lookup textures from a string.
		 */
		public override void Loop(uint time_delta)
		{
			// While the asset is missing, the name lookup repeats every frame, and base.Loop still
			// queues the sprite.
			if(this.spritesheet_asset == null)
			{
				this.SetSpriteSheet(this.spritesheet);
			}
			
			base.Loop(time_delta);
		}
		/**
		 * Performs a bounding-box hit test against the sprite.
		 * Use this test for HUD elements
		 * or for mouse-hover over objects.  It is also somewhat
		 * useful for simple collision detection for
		 * "arcade" games.
		 */
		public bool PointTest(Vec3 point)
		{
			// Uses center from the last UpdateObjMatrix and ignores rotation and scale; edges
			// count as hits, so the box is closed.
			if(this.spritesheet_asset == null)
			{
				return false;
			}
			
			//check bounds on x axis
			float min = this.center.x - this.spritesheet_asset.half_sprite_width;
			if(point.x < min)
			{
				return false;
			}
			float max = this.center.x + this.spritesheet_asset.half_sprite_width;
			if(point.x > max)
			{
				return false;
			}
			
			//check bounds on y axis
			float max2;
			float min2 = this.center.y - this.spritesheet_asset.half_sprite_height;
			if(point.y < min2)
			{
				return false;
			}
			max2 = this.center.y + this.spritesheet_asset.half_sprite_height;
			if(point.y > max2)
			{
				return false;
			}
			
			return true;
		}
	}
}
