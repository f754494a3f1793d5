/*
 * A 3x3 float matrix stored column-major in a nine-element array, so row r, column c sits at index
 * (c-1)*3+(r-1); for example rm12 goes to index 3. RotX, RotY, RotZ, Id, Scale and both Set
 * overloads overwrite all nine entries of this matrix in place. Mult and the * operator read both
 * operands and return a new matrix. Rot builds one matrix per axis, multiplies them in the chosen
 * order and copies the product into this instance.
 */
using System;

namespace aldeTor.Mathematics
{
	public class Mat3x3
	{
		/// <summary>
		/// Column-major storage that every method indexes directly; none of them reallocates it, so
		/// a caller holding this array sees later in-place changes.
		/// </summary>
		public float[]	matrix;
		
		public Mat3x3()
		{
			// A new float array is all zeros, so setting the diagonal slots 0, 4 and 8 gives the
			// identity.
			this.matrix = new float[9];
			this.matrix[0] = 1.0f;
			this.matrix[4] = 1.0f;
			this.matrix[8] = 1.0f;
		}
		
		/// <summary>
		/// Arguments come row by row, rmRC being row R and column C, and go into column-major
		/// slots, so rm12 lands in index 3 and rm21 in index 1.
		/// </summary>
		public Mat3x3(	float rm11, float rm12, float rm13,
						float rm21, float rm22, float rm23,
						float rm31, float rm32, float rm33)
		{
			this.matrix = new float[9];
			this.matrix[0] = rm11;
			this.matrix[3] = rm12;
			this.matrix[6] = rm13;
			this.matrix[1] = rm21;
			this.matrix[4] = rm22;
			this.matrix[7] = rm23;
			this.matrix[2] = rm31;
			this.matrix[5] = rm32;
			this.matrix[8] = rm33;
		}

		//
		// helpers
		
		public void Set(Mat3x3 src)
		{
			// Copies values rather than the array reference, so this matrix and src stay
			// independent afterwards.
			this.matrix[0] = src.matrix[0];
			this.matrix[3] = src.matrix[3];
			this.matrix[6] = src.matrix[6];
			this.matrix[1] = src.matrix[1];
			this.matrix[4] = src.matrix[4];
			this.matrix[7] = src.matrix[7];
			this.matrix[2] = src.matrix[2];
			this.matrix[5] = src.matrix[5];
			this.matrix[8] = src.matrix[8];
		}
		
		public void Set(float rm11, float rm12, float rm13,
						float rm21, float rm22, float rm23,
						float rm31, float rm32, float rm33)
		{
			this.matrix[0] = rm11;
			this.matrix[3] = rm12;
			this.matrix[6] = rm13;
			this.matrix[1] = rm21;
			this.matrix[4] = rm22;
			this.matrix[7] = rm23;
			this.matrix[2] = rm31;
			this.matrix[5] = rm32;
			this.matrix[8] = rm33;
		}

		//
		// generic math
		
		// mult this by argument and return the result
		public Mat3x3 Mult(Mat3x3 b) {
			// Each entry is a row of this dotted with a column of b; entry [0] uses b's slots 0, 1
			// and 2. The sums go into a new matrix and neither input is written, so a.Mult(a) is
			// fine.
			Mat3x3 dst = new Mat3x3();
			dst.matrix[0] = (this.matrix[0] * b.matrix[0]) + (this.matrix[3] * b.matrix[1]) + (this.matrix[6] * b.matrix[2]);
			dst.matrix[3] = (this.matrix[0] * b.matrix[3]) + (this.matrix[3] * b.matrix[4]) + (this.matrix[6] * b.matrix[5]);
			dst.matrix[6] = (this.matrix[0] * b.matrix[6]) + (this.matrix[3] * b.matrix[7]) + (this.matrix[6] * b.matrix[8]);
			dst.matrix[1] = (this.matrix[1] * b.matrix[0]) + (this.matrix[4] * b.matrix[1]) + (this.matrix[7] * b.matrix[2]);
			dst.matrix[4] = (this.matrix[1] * b.matrix[3]) + (this.matrix[4] * b.matrix[4]) + (this.matrix[7] * b.matrix[5]);
			dst.matrix[7] = (this.matrix[1] * b.matrix[6]) + (this.matrix[4] * b.matrix[7]) + (this.matrix[7] * b.matrix[8]);
			dst.matrix[2] = (this.matrix[2] * b.matrix[0]) + (this.matrix[5] * b.matrix[1]) + (this.matrix[8] * b.matrix[2]);
			dst.matrix[5] = (this.matrix[2] * b.matrix[3]) + (this.matrix[5] * b.matrix[4]) + (this.matrix[8] * b.matrix[5]);
			dst.matrix[8] = (this.matrix[2] * b.matrix[6]) + (this.matrix[5] * b.matrix[7]) + (this.matrix[8] * b.matrix[8]);
			return dst;
		}

		//
		// transformation
		
		public float Determinent()
		{
			// Cofactor expansion along row 1: a11(a22a33-a23a32) + a12(a23a31-a21a33) +
			// a13(a21a32-a22a31), with a11=[0], a12=[3], a13=[6], a21=[1], a22=[4], a23=[7],
			// a31=[2], a32=[5], a33=[8]. The identity gives 1.
			return this.matrix[0] * (this.matrix[4] * this.matrix[8] - this.matrix[7] * this.matrix[5])
				 + this.matrix[3] * (this.matrix[7] * this.matrix[2] - this.matrix[1] * this.matrix[8])
				 + this.matrix[6] * (this.matrix[1] * this.matrix[5] - this.matrix[4] * this.matrix[2]);
		}		
		
		/* x axis rotation */
		public void RotX (float radians)
		{
			// Discards the previous contents; read by rows, the result is (1,0,0), (0,cos,sin),
			// (0,-sin,cos).
			this.matrix[0] = 1.0f;
			this.matrix[3] = 0.0f;
			this.matrix[6] = 0.0f;

			this.matrix[1] = 0.0f;
			this.matrix[4] = (float)Math.Cos(radians);
			this.matrix[7] = (float)Math.Sin(radians);

			this.matrix[2] = 0.0f;
			this.matrix[5] = -(float)Math.Sin(radians);
			this.matrix[8] = (float)Math.Cos(radians);
		}

		/* y axis rotation */
		public void RotY (float radians)
		{
			// Read by rows, the result is (cos,0,-sin), (0,1,0), (sin,0,cos), replacing the old
			// contents.
			this.matrix[0] = (float)Math.Cos(radians);
			this.matrix[3] = 0.0f;
			this.matrix[6] = -(float)Math.Sin(radians);
			
			this.matrix[1] = 0.0f;
			this.matrix[4] = 1.0f;
			this.matrix[7] = 0.0f;
			
			this.matrix[2] = (float)Math.Sin(radians);
			this.matrix[5] = 0.0f;
			this.matrix[8] = (float)Math.Cos(radians);
		}

		/* z axis rotation */
		public void RotZ (float radians)
		{
			// Read by rows, the result is (cos,sin,0), (-sin,cos,0), (0,0,1), replacing the old
			// contents.
			this.matrix[0] = (float)Math.Cos(radians);
			this.matrix[3] = (float)Math.Sin(radians);
			this.matrix[6] = 0.0f;
			
			this.matrix[1] = -(float)Math.Sin(radians);
			this.matrix[4] = (float)Math.Cos(radians);
			this.matrix[7] = 0.0f;
			
			this.matrix[2] = 0.0f;
			this.matrix[5] = 0.0f;
			this.matrix[8] = 1.0f;
		}
		
		/* composite x/y/z axis rotation */
		public void Rot (Vec3 radians, eRotOrder order)
		{
			var rot_x	= new Mat3x3 ();
			var rot_y	= new Mat3x3 ();
			var rot_z	= new Mat3x3 ();
			
			rot_x.RotX (radians.x);
			rot_y.RotY (radians.y);
			rot_z.RotZ (radians.z);
			
			Mat3x3 rm;
			// Any order other than ZYX, including unlisted values, takes the XYZ product. The *
			// chain runs left to right, so XYZ is (rot_z*rot_y)*rot_x, and for a column vector
			// multiplied on the right, rot_x acts first.
			switch(order) {
			default:
			case eRotOrder.XYZ:
				rm = rot_z * rot_y * rot_x;
				break;
			case eRotOrder.ZYX:
				rm = rot_x * rot_y * rot_z;
				break;
			}
			
			// The product replaces this matrix's contents instead of being combined with them.
			this.Set (rm);
		}

		//
		// MODIFIERS
		
		public void Id()
		{
			this.matrix[0] = 1.0f;
			this.matrix[3] = 0.0f;
			this.matrix[6] = 0.0f;
			
			this.matrix[1] = 0.0f;
			this.matrix[4] = 1.0f;
			this.matrix[7] = 0.0f;
			
			this.matrix[2] = 0.0f;
			this.matrix[5] = 0.0f;
			this.matrix[8] = 1.0f;
		}

		/// <summary>
		/// Builds a pure diagonal scale that replaces the existing contents instead of scaling
		/// them; Vec3(2,3,4) gives diag(2,3,4).
		/// </summary>
		public void Scale(Vec3 scale)
		{
			this.matrix[0] = scale.x;
			this.matrix[3] = 0.0f;
			this.matrix[6] = 0.0f;
			
			this.matrix[1] = 0.0f;
			this.matrix[4] = scale.y;
			this.matrix[7] = 0.0f;
			
			this.matrix[2] = 0.0f;
			this.matrix[5] = 0.0f;
			this.matrix[8] = scale.z;
		}

		//
		// operators

		public static Mat3x3 operator *(Mat3x3 a, Mat3x3 b)
		{
			// Allocates a new matrix on each use and leaves both operands unchanged.
			return (a.Mult(b));
		}
	}
}
