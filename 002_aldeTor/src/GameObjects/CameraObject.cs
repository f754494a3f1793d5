using System;
using System.Collections.Generic;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	/** A camera object looks at a portion of the world
	  * The camera's transform is loop-based, built from the transforms
	  * of its kids, e.g. an attachment object.
	  *  
	  */
	public class CameraObject : GameObject
	{
		/// <summary>
		/// render_layer defaults to "main", the same default as RenderObject and ClearColorObject.
		/// </summary>
		public CameraObject()
		{
			this.render_layer = "main";
			this.proj_matrix = new Mat4x4();
			this.iproj_matrix = new Mat4x4();
			this.view_matrix = new Mat4x4();
			this.iview_matrix = new Mat4x4();
			this.projview_matrix = new Mat4x4();
			this.iprojview_matrix = new Mat4x4();
			this.scratch = new Mat3x3();
		}
		
		public aldeTor.Mathematics.Mat4x4 proj_matrix;
		public aldeTor.Mathematics.Mat4x4 iproj_matrix;
		
		public aldeTor.Mathematics.Mat4x4 view_matrix;
		public aldeTor.Mathematics.Mat4x4 iview_matrix;
		
		public aldeTor.Mathematics.Mat4x4 projview_matrix;
		public aldeTor.Mathematics.Mat4x4 iprojview_matrix;
		
		public aldeTor.Mathematics.Mat3x3 scratch;
		
		public bool force_int_trans;
		
		public string render_layer;
		
		public virtual void Copy(CameraObject dest)
		{
			dest.render_layer = this.render_layer;
			this.proj_matrix.CopyTo(dest.proj_matrix);
			this.iproj_matrix.CopyTo(dest.iproj_matrix);
			this.view_matrix.CopyTo(dest.view_matrix);
			this.iview_matrix.CopyTo(dest.iview_matrix);
			this.projview_matrix.CopyTo(dest.projview_matrix);
			this.iprojview_matrix.CopyTo(dest.iprojview_matrix);
			dest.force_int_trans = this.force_int_trans;
		}
		
		public override void Dispose()
		{
		}
		
		/// <summary>
		/// The base camera never culls; cam_pos is expected to be in camera space relative to the
		/// ortho planes.
		/// </summary>
		public virtual bool CullTest(aldeTor.Mathematics.Vec3 cam_pos, float radius)
		{
			//returns
			//    true if object is offscreen, and should not be drawn
			//    false if object on screen, and should be drawn
			return false; //default; override to get useful behavior.
		}
		
		/**
		 * Returns the render box of visible tiles on a tile map
		 */
		public virtual void ComputeTileMapRenderBox(aldeTor.Render.RenderListNode tilemap, ref aldeTor.Render.TileMapRenderBox box)
		{
			// With a missing asset the box is created but its fields are left as they were.
			aldeTor.Assets.TileMapAsset fsa = tilemap.tilemap;
			aldeTor.Assets.SpriteSheetAsset ssa = tilemap.spritesheet;
			if(box == null)
			{
				box = new aldeTor.Render.TileMapRenderBox();
			}
			if((fsa == null) || (ssa == null))
			{
				return;
			}
			//start at left and bottom edges by default for generic camera.
			box.start_x = (int)0;
			box.start_y = (int)0;
			// The base camera covers the whole map: start is 0,0 and the size is the full map.
			box.width = fsa.map.width;
			box.height = fsa.map.height;
			box.center.Set(tilemap.center);
		}
		
		public virtual void ComputeTileMapRenderBox(aldeTor.GameObjects.TileMapObject tilemap, ref aldeTor.Render.TileMapRenderBox box)
		{
			aldeTor.Assets.TileMapAsset fsa = tilemap.tilemap_asset;
			aldeTor.Assets.SpriteSheetAsset ssa = tilemap.spritesheet_asset;
			if(box == null)
			{
				box = new aldeTor.Render.TileMapRenderBox();
			}
			if((fsa == null) || (ssa == null))
			{
				return;
			}
			//start at left and bottom edges by default for generic camera.
			box.start_x = (int)0;
			box.start_y = (int)0;
			box.width = fsa.map.width;
			box.height = fsa.map.height;
		}
	}
	
	
	/** OrthoCameraObject looks at the world with an orthographic
	  * projection.
	  * 
	  * members:
	  *    left, right, top, bottom, near, far define the orthographic planes to clip.
	  */
	public class OrthoCameraObject : CameraObject
	{
		public OrthoCameraObject()
		{
			this.left = -1.0f;
			this.right = 1.0f;
			this.top = 1.0f;
			this.bottom = -1.0f;
			this.near = -1.0f;
			// near and far are passed through to Ortho as they are; these defaults give a range
			// from -1 to -1000.
			this.far = -1000.0f;
			
			this.setup = false;
			this.scratch1 = new aldeTor.Mathematics.Vec3();
			this.scratch2 = new aldeTor.Mathematics.Vec3();
		}
		
		public float left;
		public float right;
		public float top;
		public float bottom;
		
		public float near;
		public float far;
		
		public string camera_asset;
		private bool setup;
		
		private Vec3 scratch1;
		private Vec3 scratch2;
		
		public override void Copy(CameraObject dest)
		{
			base.Copy(dest);
			if(dest is OrthoCameraObject)
			{
				OrthoCameraObject ocdest = (OrthoCameraObject)dest;
				ocdest.left = this.left;
				ocdest.right = this.right;
				ocdest.top = this.top;
				ocdest.bottom = this.bottom;
				// left is copied twice.
				ocdest.left = this.left;
				ocdest.near = this.near;
				ocdest.far = this.far;
				ocdest.setup = this.setup;
			}
		}
		
		/**
		 * Sets Camera Settings from asset name.  This is the public "Set Camera" API.
		 */
		public bool SetFromAsset(string asset_name)
		{
			aldeTor.Assets.OrthoCameraAsset asset = null;
			// A failed lookup leaves asset null, so the overload below returns false and no
			// setting changes.
			aldeTor.Engine.assets.Find<aldeTor.Assets.OrthoCameraAsset>(asset_name, ref asset);
			return this.SetFromAsset(asset);
		}
		
		/**
		 * Sets Camera Settings from asset id.
		 * This is useful shortcut for scene settings.
		 */
		public bool SetFromAsset(uint asset_id)
		{
			aldeTor.Assets.OrthoCameraAsset asset = null;
			aldeTor.Assets.Asset.Find<aldeTor.Assets.OrthoCameraAsset>(asset_id, ref asset);
			return this.SetFromAsset(asset);
		}
		
		/*
		 * Sets camera settings from a camera asset (pointer).
		 */
		public bool SetFromAsset(aldeTor.Assets.OrthoCameraAsset asset)
		{
			if (asset == null)
			{
				return false;
			}
			this.left = asset.left;
			this.right = asset.right;
			this.top = asset.top;
			this.bottom = asset.bottom;
			this.near = asset.near;
			this.far = asset.far;
			this.force_int_trans = asset.force_int_trans;
			return true;
		}
		
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			// Retried every frame until the asset loads; after success, later changes to
			// camera_asset are ignored.
			if((this.setup == false) && !string.IsNullOrEmpty(this.camera_asset))
			{
				this.setup = this.SetFromAsset(this.camera_asset);
			}
			
			// The camera's world transform comes from its kids, such as an attachment, and is the
			// inverse of the view matrix.
			this.BuildTransform(ref this.iview_matrix);
			if(this.force_int_trans == true)
			{
				this.iview_matrix.FloorTrans();
			}
			// Floored before inverting, so view and inverse view stay consistent with each other.
			this.iview_matrix.Inverse(this.view_matrix, this.scratch);
			
			this.proj_matrix.Ortho(this.left, this.right, this.top, this.bottom, this.near, this.far);
			this.proj_matrix.Inverse(this.iproj_matrix, this.scratch);
			
			this.proj_matrix.Mult(this.view_matrix, this.projview_matrix);
			this.projview_matrix.Inverse(this.iprojview_matrix, this.scratch);
			
			// The camera queues itself for the renderer every frame it loops.
			Engine.render.render_queue.Add(this);
		}
		
		public override bool CullTest(aldeTor.Mathematics.Vec3 cam_pos, float radius)
		{
			// This compares against the ortho extents without any view offset, so cam_pos must
			// already be relative to the camera. A circle that touches an edge counts as on
			// screen.
			if( (cam_pos.x+radius < this.left) || (cam_pos.x-radius > this.right)
			  ||(cam_pos.y+radius < this.bottom) || (cam_pos.y-radius > this.top))
			{
				return true; //offscreen
			}
			return false; //onscreen
		}
		
		/**
		 * Returns the render box of visible tiles on a tile map
		 */
		public override void ComputeTileMapRenderBox(aldeTor.Render.RenderListNode tilemap, ref aldeTor.Render.TileMapRenderBox box)
		{
			aldeTor.Assets.SpriteSheetAsset ssa = tilemap.spritesheet;
			if(box == null)
			{
				box = new aldeTor.Render.TileMapRenderBox();
			}
			if(ssa == null)
			{
				return;
			}
			
			// Only translation is used; rotation and scale on the camera are ignored in tile
			// culling.
			this.iview_matrix.CopyTrans(this.scratch1);
			
			this.scratch2.Set(this.scratch1);
			this.scratch2.x += this.left;
			this.scratch2.y += this.bottom;
			tilemap.GetMapCoords(this.scratch2, out box.start_x, out box.start_y);
			
			this.scratch2.Set(this.scratch1);
			this.scratch2.x += this.right;
			this.scratch2.y += this.top;
			tilemap.GetMapCoords(this.scratch2, out box.width, out box.height);
			
			// GetMapCoords returns the far corner, which becomes a count including both ends:
			// tiles 3 to 7 give a width of 5.
			box.width -= box.start_x;
			box.height -= box.start_y;
			box.width += 1;
			box.height += 1;
			box.center.Set(tilemap.center);
			// center moves to the first visible tile, in sprite-size steps from the map center.
			box.center.x += box.start_x * ssa.sprite_width;
			box.center.y += box.start_y * ssa.sprite_height;
		}
		
		/**
		 * Returns the render box of visible tiles on a tile map
		 */
		public override void ComputeTileMapRenderBox(aldeTor.GameObjects.TileMapObject tilemap, ref aldeTor.Render.TileMapRenderBox box)
		{
			aldeTor.Assets.SpriteSheetAsset ssa = tilemap.spritesheet_asset;
			if(box == null)
			{
				box = new aldeTor.Render.TileMapRenderBox();
			}
			if(ssa == null)
			{
				return;
			}
			
			// Same steps as the RenderListNode overload, but without setting the box center.
			this.iview_matrix.CopyTrans(this.scratch1);
			
			this.scratch2.Set(this.scratch1);
			this.scratch2.x += this.left;
			this.scratch2.y += this.bottom;
			tilemap.GetMapCoords(this.scratch2, out box.start_x, out box.start_y);
			
			this.scratch2.Set(this.scratch1);
			this.scratch2.x += this.right;
			this.scratch2.y += this.top;
			tilemap.GetMapCoords(this.scratch2, out box.width, out box.height);
			
			box.width -= box.start_x;
			box.height -= box.start_y;
			box.width += 1;
			box.height += 1;
			box.center.Set(tilemap.center);
			box.center.x += box.start_x * ssa.sprite_width;
			box.center.y += box.start_y * ssa.sprite_height;
		}
	}
	
	public class ProjCameraObject : CameraObject
	{
		public ProjCameraObject()
		{
		}
	}
}
