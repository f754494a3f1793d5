/*
 * A 4D float vector in a four-element array, where x/y/z/w and the colour names r/g/b/a address
 * slots 0 to 3. The three-argument constructor and Set(Vec3) fill w with 1, while the single-value
 * constructor puts its value in w too. Add, Sub, Mult and the operators return new vectors, while
 * Set, AddTo, SubFrom, MultBy and SetMult change this one in place.
 */
namespace aldeTor.Mathematics
{
	public class Vec4
	{
		public float[] vals;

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

		public float w
		{
			get{ return this.vals[3]; }
			set{ this.vals[3] = value; }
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
		
		public float a
		{
			get{ return this.vals[3]; }
			set{ this.vals[3] = value; }
		}
		
		public Vec4()
		{
			this.vals = new float[4];
		}
		
		public Vec4(float x, float y, float z, float w)
		{
			this.vals = new float[4];
			this.vals[0] = x;
			this.vals[1] = y;
			this.vals[2] = z;
			this.vals[3] = w;
		}

		public Vec4(float x, float y, float z)
		{
			this.vals = new float[4];
			this.vals[0] = x;
			this.vals[1] = y;
			this.vals[2] = z;
			// A missing w defaults to 1, so Vec4(1,2,3) is (1,2,3,1).
			this.vals[3] = 1.0f;
		}
		
		public Vec4(float val)
		{
			this.vals = new float[4];
			this.vals[0] = val;
			this.vals[1] = val;
			this.vals[2] = val;
			// Unlike the three-argument form, w also gets val, so Vec4(0) is (0,0,0,0).
			this.vals[3] = val;
		}
		
		//
		// generic maths
		
		public Vec4 Add(Vec4 vec)
		{
			// w is combined like the other slots, so adding two vectors whose w is 1 gives w 2,
			// and subtracting them gives w 0.
			return new Vec4(this.vals[0] + vec.vals[0], this.vals[1] + vec.vals[1], this.vals[2] + vec.vals[2], this.vals[3] + vec.vals[3]);
		}
		
		public Vec4 Sub(Vec4 vec)
		{
			return new Vec4(this.vals[0] - vec.vals[0], this.vals[1] - vec.vals[1], this.vals[2] - vec.vals[2], this.vals[3] - vec.vals[3]);
		}
		
		public Vec4 Mult(float val)
		{
			// w is scaled as well.
			return new Vec4(this.vals[0] * val, this.vals[1] * val, this.vals[2] * val, this.vals[3] * val);
		}

		//
		// helpers
		
		// copy all values of vec into this
		public void Set(Vec4 src)
		{
			this.vals[0] = src.vals[0];
			this.vals[1] = src.vals[1];
			this.vals[2] = src.vals[2];
			this.vals[3] = src.vals[3];
		}

		public void Set (float x, float y, float z, float w) {
			this.vals[0] = x;
			this.vals[1] = y;
			this.vals[2] = z;
			this.vals[3] = w;
		}
		
		public void AddTo(Vec4 vec)
		{
			this.vals[0] += vec.vals[0];
			this.vals[1] += vec.vals[1];
			this.vals[2] += vec.vals[2];
			this.vals[3] += vec.vals[3];
		}
		
		public void SubFrom(Vec4 vec)
		{
			this.vals[0] -= vec.vals[0];
			this.vals[1] -= vec.vals[1];
			this.vals[2] -= vec.vals[2];
			this.vals[3] -= vec.vals[3];
		}
		
		public void MultBy(float val)
		{
			this.vals[0] *= val;
			this.vals[1] *= val;
			this.vals[2] *= val;
			this.vals[3] *= val;
		}
		
		public void SetMult(Vec4 src, float val)
		{
			this.vals[0] = src.vals[0] * val;
			this.vals[1] = src.vals[1] * val;
			this.vals[2] = src.vals[2] * val;
			this.vals[3] = src.vals[3] * val;
		}

		// Vec3.Set()
		public void Set (Vec3 src) {
			this.vals[0] = src.vals[0];
			this.vals[1] = src.vals[1];
			this.vals[2] = src.vals[2];
			// w is forced to 1 whatever it held before, matching the three-argument constructor.
			this.vals[3] = 1.0f;
		}
		
		// operators
		public static Vec4 operator +(Vec4 a, Vec4 b)
		{
			// Each operator allocates a new Vec4 through the matching method.
			return (a.Add(b));
		}
			
		public static Vec4 operator -(Vec4 a, Vec4 b)
		{
			return (a.Sub(b));
		}
		
		public static Vec4 operator *(Vec4 a, float b)
		{
			return (a.Mult(b));
		}
	}
}
