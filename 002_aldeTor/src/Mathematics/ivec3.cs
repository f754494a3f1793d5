using System;

namespace aldeTor.Mathematics
{
   /// <summary>
   /// Integer 3-component vector. The x/y/z, r/g/b and R/G/B properties all alias the same three
   /// slots of vals, so setting r also changes x and R.
   /// </summary>
   public class iVec3
   {
      // big hunk o ints
      public int[] vals;
      public int x { get { return vals[0]; } set { vals[0] = value; } }
      public int y { get { return vals[1]; } set { vals[1] = value; } }
      public int z { get { return vals[2]; } set { vals[2] = value; } }
      public int r { get { return vals[0]; } set { vals[0] = value; } }
      public int g { get { return vals[1]; } set { vals[1] = value; } }
      public int b { get { return vals[2]; } set { vals[2] = value; } }
      public int R { get { return vals[0]; } set { vals[0] = value; } }
      public int G { get { return vals[1]; } set { vals[1] = value; } }
      public int B { get { return vals[2]; } set { vals[2] = value; } }

      // constructor
      public iVec3()
      {
         this.vals = new int[3];
      }

      // constructor
      public iVec3(int x, int y, int z)
      {
         this.vals = new int[3];
         this.vals[0] = x;
         this.vals[1] = y;
         this.vals[2] = z;
      }

      // constructor
      public iVec3(int val)
      {
         this.vals = new int[3];
         this.vals[0] = val;
         this.vals[1] = val;
         this.vals[2] = val;
      }

      // returns a copy of this object
      public iVec3 Clone()
      {
         // The copy gets its own array, so later changes to either vector never reach the other.
         iVec3 r = new iVec3();
         r.Set(this);
         return r;
      }

      // returns a clone of this object and adds the specified x, y, and z offsets to it
      public iVec3 Clone(int x_off, int y_off, int z_off)
      {
         // Only the new copy is offset and this vector is left unchanged. For example (1,2,3) with
         // offsets (1,0,-1) gives (2,2,2).
         iVec3 r = new iVec3();
         r.x = this.x + x_off;
         r.y = this.y + y_off;
         r.z = this.z + z_off;
         return r;
      }

      // basic vector functions
      public iVec3 Add(iVec3 vec) { return new iVec3((int)(this.vals[0]+vec.vals[0]), (int)(this.vals[1]+vec.vals[1]), (int)(this.vals[2]+vec.vals[2])); }
      /// <summary>
      /// Add, Sub, Mult and Cross return new vectors and leave both operands unchanged. Int
      /// arithmetic wraps on overflow unless checked arithmetic is on.
      /// </summary>
      public iVec3 Sub(iVec3 vec) { return new iVec3((int)(this.vals[0]-vec.vals[0]), (int)(this.vals[1]-vec.vals[1]), (int)(this.vals[2]-vec.vals[2])); }
      public iVec3 Mult(int val) { return new iVec3((int)(this.vals[0]*val), (int)(this.vals[1]*val), (int)(this.vals[2]*val)); }
      public int Dot(iVec3 vec) { return (int)(this.vals[0]*vec.vals[0]+this.vals[1]*vec.vals[1]+this.vals[2]*vec.vals[2]); }
      /// <summary>
      /// For example (1,0,0) crossed with (0,1,0) gives (0,0,1).
      /// </summary>
      public iVec3 Cross(iVec3 vec) { return new iVec3((int)(this.vals[1]*vec.vals[2]-this.vals[2]*vec.vals[1]), (int)(this.vals[2]*vec.vals[0]-this.vals[0]*vec.vals[2]), (int)(this.vals[0]*vec.vals[1]-this.vals[1]*vec.vals[0])); }
      /// <summary>
      /// The square root is truncated toward zero, so (3,4,0) gives 5 but (1,1,0) gives 1. The sum
      /// of squares is an int, so components above about 26,000 can wrap before the root is taken.
      /// </summary>
      public int Length() { return (int)Math.Sqrt((double)(this.vals[0]*this.vals[0]+this.vals[1]*this.vals[1]+this.vals[2]*this.vals[2])); }
      /// <summary>
      /// This is the length of b minus this, so a.Distance(b) equals b.Distance(a).
      /// </summary>
      public int Distance(iVec3 b) { iVec3 dist = b.Sub(this); return dist.Length(); }

      // sets all to val
      public void Set(int val) { this.vals[0] = val; this.vals[1] = val; this.vals[2] = val; }

      // sets all to max int
      public void SetToMaxFloat() { this.Set(int.MaxValue); }

      // sets all to min int
      public void SetToMinFloat() { this.Set(int.MinValue); }

      // copies vector
      public void Set(iVec3 src) { this.vals[0] = src.vals[0]; this.vals[1] = src.vals[1]; this.vals[2] = src.vals[2]; }

      // helpful for copying from non ivector type things
      public void Set(int x, int y, int z) { this.vals[0] = x; this.vals[1] = y; this.vals[2] = z; }

      // makes this object's values the values out of the specified Mat4x4 matrix
      public void Set(Mat4x4 mat)
      {
         this.vals[0] = (int)mat.x;
         this.vals[1] = (int)mat.y;
         this.vals[2] = (int)mat.z;
      }

      // adds a value to all values in this ivec3
      public void AddTo(int val) { this.vals[0] += val; this.vals[1] += val; this.vals[2] += val; }

      // adds a value vector to this ivec3
      public void AddTo(iVec3 vec) { this.vals[0] += vec.vals[0]; this.vals[1] += vec.vals[1]; this.vals[2] += vec.vals[2]; }
      public void SubFrom(iVec3 vec) { this.vals[0] -= vec.vals[0]; this.vals[1] -= vec.vals[1]; this.vals[2] -= vec.vals[2]; }

      // subtracts the position from the specified Mat4x4 matrix
      public void SubFrom(Mat4x4 mat)
      {
         this.vals[0] -= (int)mat.x;
         this.vals[1] -= (int)mat.y;
         this.vals[2] -= (int)mat.z;
      }

      // multiplies this vector by the specified value
      public void MultBy(int val) { this.vals[0] *= val; this.vals[1] *= val; this.vals[2] *= val; }

      // sets this ivec3 to src * val
      public void SetMult(iVec3 src, int val)
      {
         this.vals[0] = src.vals[0] * val;
         this.vals[1] = src.vals[1] * val;
         this.vals[2] = src.vals[2] * val;
      }

      // sets this ivec3 to an ivec2 times a val
      public void SetMult(iVec2 src, int val)
      {
         // z is always zeroed, since an iVec2 supplies only two components.
         this.vals[0] = src.vals[0] * val;
         this.vals[1] = src.vals[1] * val;
         this.vals[2] = 0;
      }

      // adds src*val to this ivec3
      public void AddMult(iVec3 src, int val)
      {
         this.vals[0] += src.vals[0] * val;
         this.vals[1] += src.vals[1] * val;
         this.vals[2] += src.vals[2] * val;
      }

      // sets this ivec3 to the max of the two vectors
      public void Max(iVec3 vec)
      {
         // Works per component: (1,5,2) with (3,0,2) gives (3,5,2), and Min gives (1,0,2).
         this.vals[0] = (int)Math.Max(this.vals[0], vec.vals[0]);
         this.vals[1] = (int)Math.Max(this.vals[1], vec.vals[1]);
         this.vals[2] = (int)Math.Max(this.vals[2], vec.vals[2]);
      }

      // sets this ivec3 to the min of the two vectors
      public void Min(iVec3 vec)
      {
         this.vals[0] = (int)Math.Min(this.vals[0], vec.vals[0]);
         this.vals[1] = (int)Math.Min(this.vals[1], vec.vals[1]);
         this.vals[2] = (int)Math.Min(this.vals[2], vec.vals[2]);
      }

      // operator overrides
      public static iVec3 operator +(iVec3 a, iVec3 b) { return a.Add(b); }
      /// <summary>
      /// Each operator allocates a new vector and never changes a or b.
      /// </summary>
      public static iVec3 operator -(iVec3 a, iVec3 b) { return a.Sub(b); }
      public static iVec3 operator *(iVec3 a, int b) { return a.Mult(b); }
   }
}
