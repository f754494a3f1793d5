using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	/**
	 * Channel for VelocityObject.  This channel has enough state
	 * (val, vel, etc) for one property being animated with acceleration.
	 */
	public class VelocityChannel
	{
		/* state variables */
		public Vec3 val;
		public Vec3 vel;
		public Vec3 acc;
		
		/* maximum and minimum values the state variables can set to.
		 * bound to -+Vec3.max_float 
		 */
		public Vec3 max;
		public Vec3 min;
		public Vec3 vel_max;
		public Vec3 vel_min;
		
		public Vec3 tmp;
		
		public VelocityChannel()
		{
			val = new Vec3();
			vel = new Vec3();
			acc = new Vec3();
			tmp = new Vec3();
			
			max = new Vec3();
			min = new Vec3();
			max.SetToMaxFloat();
			min.SetToMinFloat();
			
			vel_max = new Vec3();
			vel_min = new Vec3();
			vel_max.SetToMaxFloat();
			vel_min.SetToMinFloat();
		}
		
		/// <summary>
		/// time_delta is in milliseconds, so vel is in units per ms and acc in units per ms².
		/// Example: vel=0.1 and acc=0 over a 16 ms delta move val by 1.6.
		/// </summary>
		public void Loop(uint time_delta)
		{
			// uses equation x = x + vt + 0.5at^2, and v = v + at to approximate
			// physics equations.
			
			float t = (float)time_delta;
			
			//compute new value;
			tmp.SetMult(this.vel, t);
			// The value is updated with the old velocity before the velocity changes; swapping
			// these steps would double-count acceleration.
			this.val.AddTo(tmp);
			
			tmp.SetMult(this.acc, (float)(t*t) * 0.5f);
			this.val.AddTo(tmp);
			
			//clip to max and min
			this.val.Min(this.max);
			// Min against max and then Max against min; if min is greater than max, min wins.
			this.val.Max(this.min);
			
			
			//compute new velocity
			tmp.SetMult(this.acc, (float)t);
			this.vel.AddTo(tmp);
			
			//clip velocity to max and min
			this.vel.Min(this.vel_max);
			this.vel.Max(this.vel_min);
		}
	}
	
	/**
	 * VelocityObject.  A specialized TransformObject that automatically moves,
	 * rotates, and/or scales based on velocities
	 *
	 * members:
	 *   trans: VelocityChannel for translation
	 *   rot: VelocityChannel for rotation
	 *        applications should set this.has_rots to true if rot is used
	 *   scale: VelocityChannel for scaling
	 *          applications should set this.has_scale to true if scale is used
	 */
	public class VelocityObject : TransformObject
	{
		public VelocityObject()
		{
			this.trans = new VelocityChannel();
			this.rot = new VelocityChannel();
			this.scale = new VelocityChannel();
			// Scale starts at 1 so that turning on has_scale does not collapse the object to zero
			// size.
			this.scale.val.Set(1.0f, 1.0f, 1.0f);
			this.trans4 = new Mat4x4();
			this.rot4 = new Mat4x4();
			this.scale4 = new Mat4x4();
		}
		
		/* members */
		public VelocityChannel trans;
		public VelocityChannel rot;
		public VelocityChannel scale;
		public bool has_rots = false;
		public bool has_scale = false;
		
		/* scratch variables; used in loop() but not saved */
		private Mat4x4 trans4;
		private Mat4x4 rot4;
		private Mat4x4 scale4;
		
		public override void Loop(uint time_delta)
		{
			/* call base loop */
			base.Loop(time_delta);
			
			//loop each channel
			this.trans.Loop(time_delta);
			// When only translation is used, rot and scale are not stepped at all, so their
			// velocities freeze while has_rots and has_scale are false.
			if( (this.has_rots == false) && (this.has_scale == false))
			{
				// just translation
				this.mat.Trans(this.trans.val);
				return;
			}
			
			this.rot.Loop(time_delta);
			this.scale.Loop(time_delta);
			
			this.trans4.Trans(this.trans.val);
			this.scale4.Scale(this.scale.val);
			this.rot4.Rot(this.rot.val, eRotOrder.ZYX);
			
			//like velocity applied in rev order to the coordiante system
			this.mat = trans4 * rot4 * scale4;
		}
	}
	
}
