/*
 * A 3D float vector, also read as an RGB colour, held in a three-element array that x/y/z, r/g/b
 * and R/G/B all address. Methods that return a Vec3 allocate a new one, while Set, AddTo, SubFrom,
 * MultBy, SetMult, AddMult, Floor, Min and Max change this instance. Seeding with SetToMaxFloat or
 * SetToMinFloat and then applying Min or Max builds componentwise bounds. The static helpers
 * convert between RGB on a 0..255 scale and integer hue, saturation and value, and
 * CompareColorsHSV orders colours by those numbers.
 */
using System;

namespace aldeTor.Mathematics
{
	public class Vec3
	{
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
		
		public float z
		{
			get{ return this.vals[2]; }
			set{ this.vals[2] = value; }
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
		
		public float b
		{
			get{ return this.vals[2]; }
			set{ this.vals[2] = value; }
		}
		
		public float R
		{
			get{ return this.vals[0]; }
			set{ this.vals[0] = value; }
		}
		
		public float G
		{
			get{ return this.vals[1]; }
			set{ this.vals[1] = value; }
		}
		
		public float B
		{
			get{ return this.vals[2]; }
			set{ this.vals[2] = value; }
		}
		
		//
		// constructors
		
		public Vec3()
		{
			this.vals = new float[3];
		}
		
		public Vec3(float x, float y, float z)
		{
			this.vals = new float[3];
			this.vals[0] = x;
			this.vals[1] = y;
			this.vals[2] = z;
		}
		
		public Vec3(float val)
		{
			this.vals = new float[3];
			this.vals[0] = val;
			this.vals[1] = val;
			this.vals[2] = val;
		}
		
		public Vec3 Clone()
		{
			var dst = new Vec3();
			dst.Set(this);
			return dst;
		}
		
		/// <summary>
		/// Returns a new vector offset from this one, which stays unchanged; (1,2,3) with offsets
		/// (0,0,-1) gives (1,2,2).
		/// </summary>
		public Vec3 Clone(float x_off, float y_off, float z_off)
		{
			var dst = new Vec3();
			dst.x = this.x + x_off;
			dst.y = this.y + y_off;
			dst.z = this.z + z_off;
			return dst;
		}
		
		//
		// generic maths
		
		public Vec3 Add(Vec3 vec)
		{
			return new Vec3(this.vals[0] + vec.vals[0], this.vals[1] + vec.vals[1], this.vals[2] + vec.vals[2]);
		}
		
		public Vec3 Sub(Vec3 vec)
		{
			return new Vec3(this.vals[0] - vec.vals[0], this.vals[1] - vec.vals[1], this.vals[2] - vec.vals[2]);
		}
		
		public Vec3 Mult(float val)
		{
			return new Vec3(this.vals[0] * val, this.vals[1] * val, this.vals[2] * val);
		}
		
		public float Dot(Vec3 vec)
		{
			return this.vals[0] * vec.vals[0] + this.vals[1] * vec.vals[1] + this.vals[2] * vec.vals[2];
		}
		
		/* cross product 3d */
		public Vec3 Cross(Vec3 vec)
		{
			// Componentwise cross product; for example, (1,0,0) crossed with (0,1,0) gives
			// (0,0,1).
			return new Vec3(
				this.vals[1] * vec.vals[2] - this.vals[2] * vec.vals[1],
				this.vals[2] * vec.vals[0] - this.vals[0] * vec.vals[2],
				this.vals[0] * vec.vals[1] - this.vals[1] * vec.vals[0]);
		}

		public float Length()
		{
			return (float)Math.Sqrt(this.vals[0] * this.vals[0] + this.vals[1] * this.vals[1] + this.vals[2] * this.vals[2]);
		}

		public float Distance(Vec3 b)
		{
			Vec3 c = b.Sub (this);
			return c.Length ();
		}
		
		public Vec3 Normalize()
		{
			var length = this.Length();
			// (0,3,4) becomes (0,0.6,0.8); a zero vector comes back as an unchanged copy.
			if(length != 0.0) return new Vec3(this.vals[0] / length, this.vals[1] / length, this.vals[2] / length);
			return new Vec3(this.vals[0], this.vals[1], this.vals[2]);
		}
		
		public float Normalize(Vec3 dst)
		{
			var length = this.Length();
			// The quotients are computed before dst.Set runs, so this vector itself may be passed
			// as dst. Unlike Normalize(), a zero vector writes (0,0,0) into dst. Returns the
			// original length.
			if(length != 0.0) dst.Set(this.vals[0] / length, this.vals[1] / length, this.vals[2] / length);
			else dst.Set(0.0f);
			return length;
		}
		
		public float NormalizeSelf()
		{
			var length = this.Length();
			// A zero vector is left untouched, and the length from before scaling is returned.
			if(length != 0.0) { this.vals[0] /= length; this.vals[1] /= length; this.vals[2] /= length; }
			return length;
		}

		//
		// helpers
		
		public void Set(float val)
		{
			this.vals[0] = val;
			this.vals[1] = val;
			this.vals[2] = val;
		}
		
		public void SetToMaxFloat()
		{
			// After SetToMaxFloat, the first Min(v) call copies v's components; SetToMinFloat
			// pairs with Max in the same way.
			this.Set(float.MaxValue);
		}

		public void SetToMinFloat()
		{
			this.Set(float.MinValue);
		}

		// copy all values of vec into this
		public void Set(Vec3 src)
		{
			this.vals[0] = src.vals[0];
			this.vals[1] = src.vals[1];
			this.vals[2] = src.vals[2];
		}
		
		public void Set(float x, float y, float z)
		{
			this.vals[0] = x;
			this.vals[1] = y;
			this.vals[2] = z;
		}

		/// <summary>
		/// Copies the matrix's x, y and z properties into slots 0 to 2.
		/// </summary>
		public void Set (Mat4x4 mat)
		{
			this.vals [0] = mat.x;
			this.vals [1] = mat.y;
			this.vals [2] = mat.z;
		}
		
		public void AddTo(float val)
		{
			this.vals[0] += val;
			this.vals[1] += val;
			this.vals[2] += val;
		}
		
		public void AddTo(Vec3 vec)
		{
			this.vals[0] += vec.vals[0];
			this.vals[1] += vec.vals[1];
			this.vals[2] += vec.vals[2];
		}
		
		public void SubFrom(Vec3 vec)
		{
			this.vals[0] -= vec.vals[0];
			this.vals[1] -= vec.vals[1];
			this.vals[2] -= vec.vals[2];
		}

		public void SubFrom (Mat4x4 mat)
		{
			// Subtracts the matrix's x, y and z properties component by component.
			this.vals [0] -= mat.x;
			this.vals [1] -= mat.y;
			this.vals [2] -= mat.z;
		}
		
		public void MultBy(float val)
		{
			this.vals[0] *= val;
			this.vals[1] *= val;
			this.vals[2] *= val;
		}
		
		public void SetMult(Vec3 src, float val)
		{
			this.vals[0] = src.vals[0] * val;
			this.vals[1] = src.vals[1] * val;
			this.vals[2] = src.vals[2] * val;
		}

		/// <summary>
		/// Scales the Vec2's two components and sets z to 0.
		/// </summary>
		public void SetMult(Vec2 src, float val)
		{
			this.vals[0] = src.vals[0] * val;
			this.vals[1] = src.vals[1] * val;
			this.vals[2] = 0.0f;
		}

		public void AddMult(Vec3 src, float val)
		{
			this.vals[0] += src.vals[0] * val;
			this.vals[1] += src.vals[1] * val;
			this.vals[2] += src.vals[2] * val;
		}
		
		public void Floor()
		{
			this.vals[0] = (float)Math.Floor(this.vals[0]);
			this.vals[1] = (float)Math.Floor(this.vals[1]);
			this.vals[2] = (float)Math.Floor(this.vals[2]);
		}
		
		public void Max(Vec3 vec)
		{
			// Works per component, so the result can mix both inputs; (1,5,0) and (3,2,0) give
			// (3,5,0).
			this.vals[0] = Math.Max(this.vals[0], vec.vals[0]);
			this.vals[1] = Math.Max(this.vals[1], vec.vals[1]);
			this.vals[2] = Math.Max(this.vals[2], vec.vals[2]);
		}

		public void Min(Vec3 vec)
		{
			this.vals[0] = Math.Min(this.vals[0], vec.vals[0]);
			this.vals[1] = Math.Min(this.vals[1], vec.vals[1]);
			this.vals[2] = Math.Min(this.vals[2], vec.vals[2]);
		}

		// operators
		public static Vec3 operator +(Vec3 a, Vec3 b)
		{
			return (a.Add(b));
		}
			
		public static Vec3 operator -(Vec3 a, Vec3 b)
		{
			return (a.Sub(b));
		}
		
		public static Vec3 operator *(Vec3 a, float b)
		{
			return (a.Mult(b));
		}
		
		public static void ColorToHSV(Vec3 c, out int hue, out int sat, out int val)
		{
			// Channels are expected on a 0..255 scale and are mapped to 0..1 before max and min
			// are found.
			float rd = c.R / 255.0f;
			float gd = c.G / 255.0f;
			float bd = c.B / 255.0f;
			float max = rd;
			float min = rd;
			if (gd > max) max = gd;
			if (bd > max) max = bd;
			if (gd < min) min = gd;
			if (bd < min) min = bd;
			// Value is the largest channel as a whole percent, truncated by the int cast; 128/255
			// gives 50.
			val = (int)(max * 100);

			// For black (max 0), saturation is set to 0 and hue to -1, and the method returns
			// before dividing by max.
			if(max != 0.0f) {
				sat = (int)(((max - min) / max) * 100);
			} else {
				sat = 0;
				hue = -1;
				return;
			}

			float dif = max - min;		// for calculating hue:
			float hd;
			// The largest channel picks the sector, and red wins ties. For (255,128,0), red is max
			// and dif is 1, so hd is 0.502, which times 60 gives hue 30.
			if(rd == max) hd = (gd - bd) / dif;		// between yellow & magenta
			else if(gd == max) hd = 2.0f + (bd - rd) / dif;		// between cyan & yellow
			else hd = 4.0f + (rd - gd) / dif;			// between magenta & cyan
			hd *= 60.0f;
			// A red-max colour with blue above green yields a negative angle, which is wrapped
			// here; (255,0,128) gives -30.1 + 360, stored as 329.
			if(hd < 0.0f) hd += 360.0f;
			hue = (int)hd;
		}

		public static void HSVtoColor(int hue, int sat, int val, Vec3 dst)
		{
			// Hue is in degrees and sat/val are percents; dst receives channels on a 0..1 scale,
			// not the 0..255 scale ColorToHSV reads.
			float hd = hue;
			float sd = sat / 100.0f;
			float vd = val / 100.0f;

			// With zero saturation, all three channels equal the value and hue is ignored.
			if(sd == 0.0f) {
				dst.Set(vd);
				return;
			}

			hd /= 60.0f;

			int i;
			// i is the 60-degree sector and f the position inside it. Hue 30, sat 100, val 100
			// gives i 0, f 0.5, p 0, q 0.5, t 0.5, so the output is (1,0.5,0).
			i = (int)Math.Floor(hd);
			float   f = hd - i;
			float   p = vd * (1 - sd);
			float   q = vd * (1 - sd * f);
			float   t = vd * (1 - sd * (1 - f));

			float r, g, b;
			switch (i){
				case 0: r = vd; g = t; b = p; break;
				case 1: r = q; g = vd; b = p; break;
				case 2: r = p; g = vd; b = t; break;
				case 3: r = p; g = q; b = vd; break;
				case 4: r = t; g = p; b = vd; break;
				// Sector 5 takes this branch, as does any i outside 0..4, such as 6 from hue 360
				// or a negative i from a negative hue.
				default: r = vd; g = p; b = q; break;
			}

			dst.Set(r, g, b);
		}

		public static int CompareColorsHSV(Vec3 c1, Vec3 c2)
		{
			// Returns -1, 0 or 1, comparing saturation first, then value, then hue, so hue only
			// decides between colours with equal saturation and value.
			int h1, s1, v1;
			ColorToHSV(c1, out h1, out s1, out v1);
			int h2, s2, v2;
			ColorToHSV(c2, out h2, out s2, out v2);

	if(s1 < s2) return -1;
	if(s1 > s2) return 1;

	if(v1 < v2) return -1;
	if(v1 > v2) return 1;

	if(h1 < h2) return -1;
	if(h1 > h2) return 1;

	return 0;
}

	}

}
