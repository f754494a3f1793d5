/*
 * A 2D float vector held in a two-element array, where x/y and the colour names r/g read the same
 * slots. Add, Sub, Mult, Normalize and the operators return new vectors and leave their operands
 * untouched. Set, AddTo, SubFrom, MultBy, SetMult, AddMult, Floor and NormalizeSelf change this
 * instance in place.
 */
using System;

namespace aldeTor.Mathematics
{
	public class Vec2
	{
		/// <summary>
		/// Slot 0 is x/r and slot 1 is y/g.
		/// </summary>
		public float[]	vals;
		
		public float x
		{
			get{ return this.vals[0]; }
			set{ this.vals[0] = value; }
		}
		
		public float y
		{
			get{ return this.vals[1]; }
			set{ this.vals[1] = value; }
		}
		
		//
		// Colours
		
		public float r
		{
			get{ return this.vals[0]; }
			set{ this.vals[0] = value; }
		}
		
		public float g
		{
			get{ return this.vals[1]; }
			set{ this.vals[1] = value; }
		}
		
		public Vec2()
		{
			this.vals = new float[2];
		}
		
		public Vec2(float x, float y)
		{
			this.vals = new float[2];
			this.vals[0] = x;
			this.vals[1] = y;
		}
		
		public Vec2(float val)
		{
			this.vals = new float[2];
			this.vals[0] = val;
			this.vals[1] = val;
		}
		
		public Vec2 Clone()
		{
			// The clone gets its own array with copied values, so it shares no storage with this
			// vector.
			var dst = new Vec2();
			dst.Set(this);
			return dst;
		}
		
		//
		// generic maths
		
		public Vec2 Add(Vec2 vec)
		{
			return new Vec2(this.vals[0] + vec.vals[0], this.vals[1] + vec.vals[1]);
		}
		
		public Vec2 Sub(Vec2 vec)
		{
			return new Vec2(this.vals[0] - vec.vals[0], this.vals[1] - vec.vals[1]);
		}
		
		public Vec2 Mult(float val)
		{
			return new Vec2(this.vals[0] * val, this.vals[1] * val);
		}
		
		public float Dot(Vec2 vec)
		{
			return this.vals[0] * vec.vals[0] + this.vals[1] * vec.vals[1];
		}

		/// <summary>
		/// Treats the z of both vectors as zero, since a Vec2 has no third slot, so the x and y of
		/// the cross product are zero.
		/// </summary>
		public Vec2 Cross(Vec2 vec)
		{
			return new Vec2(0f, 0f);
		}

		public float Length()
		{
			return (float)Math.Sqrt(this.vals[0] * this.vals[0] + this.vals[1] * this.vals[1]);
		}
		
		public float Distance(Vec2 b)
		{
			// Takes the length of b - this; for example, (0,0) to (3,4) gives 5.
			var c = b.Sub (this);
			return c.Length ();
		}

		public Vec2 Normalize()
		{
			float norm;
			norm = this.Length();
			// Dividing by the length turns (3,4) into (0.6,0.8). A zero-length vector comes back
			// as an unchanged copy, with no division by zero.
			if(norm != 0.0) return new Vec2(this.vals[0] / norm, this.vals[1] / norm);
			return new Vec2(this.vals[0], this.vals[1]);
		}

		public float NormalizeSelf()
		{
			float norm;
			norm = this.Length();
			// Returns the length from before scaling; a zero vector is left as it is and 0 is
			// returned.
			if(norm != 0.0) { this.vals[0] /= norm; this.vals[1] /= norm; }
			return norm;
		}

		//
		// helpers
		
		// copy all values of vec into this
		public void Set(Vec2 src)
		{
			this.vals[0] = src.vals[0];
			this.vals[1] = src.vals[1];
		}
		
		public void Set(float x, float y)
		{
			this.vals[0] = x;
			this.vals[1] = y;
		}
		
		public void Set(Vec3 src)
		{
			// Takes x and y from the Vec3 and drops z.
			this.vals[0] = src.vals[0];
			this.vals[1] = src.vals[1];
		}
		
		public void AddTo(Vec2 vec)
		{
			this.vals[0] += vec.vals[0];
			this.vals[1] += vec.vals[1];
		}
		
		public void SubFrom(Vec2 vec)
		{
			this.vals[0] -= vec.vals[0];
			this.vals[1] -= vec.vals[1];
		}
		
		public void MultBy(float val)
		{
			this.vals[0] *= val;
			this.vals[1] *= val;
		}
		
		public void SetMult(Vec2 src, float val)
		{
			this.vals[0] = src.vals[0] * val;
			this.vals[1] = src.vals[1] * val;
		}
		
		public void AddMult(Vec2 src, float val)
		{
			this.vals[0] += src.vals[0] * val;
			this.vals[1] += src.vals[1] * val;
		}
		
		public void Floor()
		{
			// Math.Floor rounds toward negative infinity, so -1.5 becomes -2 and 1.5 becomes 1.
			this.vals[0] = (float)Math.Floor(this.vals[0]);
			this.vals[1] = (float)Math.Floor(this.vals[1]);
		}
		
		// operators
		public static Vec2 operator +(Vec2 a, Vec2 b)
		{
			// Each operator calls the matching allocating method, so every use creates a new Vec2.
			return (a.Add(b));
		}
			
		public static Vec2 operator -(Vec2 a, Vec2 b)
		{
			return (a.Sub(b));
		}
		
		public static Vec2 operator *(Vec2 a, float b)
		{
			return (a.Mult(b));
		}

	}
}
