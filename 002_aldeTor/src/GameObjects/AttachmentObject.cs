using System;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	/** An AttachmentObject sits some place in the tree and
	  * remembers to compute a transform matrix that equals the
	  * absolute transform of some other game object in the tree.
	  * These can be used to do implement VisArea helpers, Particle
	  * emitters, follow NPCs in the scene (spy camera effect).
	  *
	  * data members:
	  *   target_id: id of target that attachment should point.
	  *
	  * killparent_on_target_death: if true, the death of the target
	  *   will kill the parent of this object
	  *   
	  */
	public class AttachmentObject : TransformObject
	{
		public AttachmentObject()
		{
			this.parallax_factor = new Vec3(1.0f);
		}
		
		/**
		 * id of the target of the transform
		 */
		public uint target_id;
		
		/**
		 * should kill parent of this object if the target dies.
		 */
		public bool killparent_on_target_death = false;
		
		/**
		 * if true, then the final transformation will have integer sampled translation components.
		 * this works well for pixel artwork, to prevent "pixel crawling."
		 */
		public bool force_int_trans = false;
		
		public bool use_parallax = false;
		
		/**
		 * x, y, and z positions for the object are further scaled by the parallax factor
		 */
		public Vec3 parallax_factor;
		
		/// <summary>
		/// Runs after its own kids, so it tracks the target's transform from when the target's
		/// parent last looped; where each sits in the tree decides whether that is this frame or
		/// last.
		/// </summary>
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			GameObject target = null;
			GameObject.FindObject<GameObject>(this.target_id, ref target);
			// A missing or dead target leaves mat at its last value. target_id 0 is never a live
			// id.
			if(target == null)
			{
				if(this.killparent_on_target_death == true)
				{
					GameObject parent_object = null;
					if(GameObject.FindObject<GameObject>(this.parent_id, ref parent_object))
					{
						// Killing the parent also kills this attachment through the parent's kid
						// list.
						parent_object.Kill();
					}
				}
				return;
			}
			
			// Replaces mat entirely with the target's transform, so any value set on mat by hand
			// is lost every frame.
			target.BuildTransform(ref this.mat);
			if(this.force_int_trans == true)
			{
				this.mat.FloorTrans();
			}
			
			// Elements 12 to 14 are the translation. A factor of 0.5 moves the object at half the
			// target's speed. This is applied even when use_parallax is false, though the default
			// factor of 1 leaves it unchanged.
			this.mat.matrix[12] *= this.parallax_factor.x;
			this.mat.matrix[13] *= this.parallax_factor.y;
			this.mat.matrix[14] *= this.parallax_factor.z;
			
			// Floored again because parallax scaling brings back fractions; for example 3 × 0.5 =
			// 1.5 floors to 1.
			if(this.force_int_trans == true)
			{
				this.mat.FloorTrans();
			}
			
			return;
		}
	}
	
	/** A Sprite Attachment Object targets a Sprite Object, and
	  * uses an attachment point asset to compute a transform matrix that
	  * gets the object's transform.
	  *
	  * This is similar to an attachment object, but allows the sprite graphics to
	  * change position, etc with animations, or to be different per sprite in
	  * a sprite sheet.  Used for determining where bullets spawn, where effects attach, etc.
	  *   
	  */
	public class SpriteAttachmentObject : AttachmentObject
	{
		public SpriteAttachmentObject()
		{
			this.spriteattachment = "";
			this.offset = new Mat4x4();
			this.scratch = new Mat4x4();
		}
		
		/**
		 * name of the attachment point asset.  This is used in lieu of the #spriteattachment_asset var directly,
		 * so that one very large asset library can be used avoiding the overhead of many smaller ones containing
		 * the same data.
		 */
		public string spriteattachment;
		
		/**
		 * the sprite attachment asset.  This is the RAM link to the sprite attachment asset,
		 * so that we do not need to constantly look-up the asset by
		 * #spriteattachment name.  If this is defined, #spriteattachment
		 * is not required.
		 */
		public aldeTor.Assets.SpriteAttachmentAsset spriteattachment_asset;
		
		/**
		 * the translation offset of the attachment point.  One per instance.
		 */
		public Mat4x4 offset;
		
		/**
		 * scratch matrix
		 */
		public Mat4x4 scratch;
		
		/// <summary>
		/// base.Loop rebuilds mat from the target first, then the sprite point offset is multiplied
		/// on, so the offset never piles up across frames.
		/// </summary>
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			if(this.spriteattachment_asset == null)
			{
				// The asset lookup by name is retried every frame until it succeeds.
				Engine.assets.Find<aldeTor.Assets.SpriteAttachmentAsset>(
					this.spriteattachment,
					ref this.spriteattachment_asset
				);
			}
			if(this.spriteattachment_asset != null)
			{
				SpriteObject target = null;
				GameObject.FindObject<SpriteObject>(this.target_id, ref target);
				
				// The target must be a SpriteObject; any other type makes FindObject fail and
				// leaves mat as the plain attachment transform.
				if(target == null)
				{
					return;
				}
				
				Vec2 point;
				
				if(this.spriteattachment_asset.GetAttachmentPoint(target, out point))
				{
					
					this.offset.Trans(point.x, point.y, 0.0f);
					this.scratch.Set(this.mat);
					this.scratch.Mult(this.offset, this.mat);
				}
				
			}
		}
	}
	
}
