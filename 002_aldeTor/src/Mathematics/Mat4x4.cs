using System;

namespace aldeTor.Mathematics
{
    /// <summary>
    /// Indices into a 16-element matrix; rm names transpose the cm names.
    /// </summary>
    public enum eMat4x4
    {
        cm11 = 0,
        cm12 = 1,
        cm13 = 2,
        cm14 = 3,

        cm21 = 4,
        cm22 = 5,
        cm23 = 6,
        cm24 = 7,

        cm31 = 8,
        cm32 = 9,
        cm33 = 10,
        cm34 = 11,

        cm41 = 12,
        cm42 = 13,
        cm43 = 14,
        cm44 = 15,

        rm11 = 0,
        rm12 = 4,
        rm13 = 8,
        rm14 = 12,

        rm21 = 1,
        rm22 = 5,
        rm23 = 9,
        rm24 = 13,

        rm31 = 2,
        rm32 = 6,
        rm33 = 10,
        rm34 = 14,

        rm41 = 3,
        rm42 = 7,
        rm43 = 11,
        rm44 = 15,

        /// <summary>
        /// Translation sits at 12, 13, 14, the same slots as cm41..cm43 and rm14..rm34.
        /// </summary>
        trans_x = 12,
        trans_y = 13,
        trans_z = 14
    }
    
    /// <summary>
    /// Order in which Euler rotations are applied.
    /// </summary>
    public enum eRotOrder
    {
        XYZ = 0,
        ZYX
    }       
}

namespace aldeTor.Mathematics
{
	/// <summary>
	/// 4x4 matrix stored column major, as the shaders take it: element row r, column c is at
	/// matrix[r + c*4], so the translation sits at 12, 13 and 14 (see eMat4x4).
	/// </summary>
	public class Mat4x4
	{
		public float[]	matrix;

		public float x { get { return matrix[12]; } set { matrix[12] = value; } }
		public float y { get { return matrix[13]; } set { matrix[13] = value; } }
		public float z { get { return matrix[14]; } set { matrix[14] = value; } }

		/// <summary>
		/// Starts as the identity.
		/// </summary>
		public Mat4x4()
		{
			this.matrix = new float[16];
			this.Id();
		}

		//
		// helpers

		public void Id()
		{
			for (int i = 0; i < 16; i++)
				this.matrix[i] = (i % 5 == 0) ? 1.0f : 0.0f;
		}

		public void Set(Mat4x4 src)
		{
			System.Array.Copy(src.matrix, this.matrix, 16);
		}

		public void CopyTo(Mat4x4 dst)
		{
			dst.Set(this);
		}

		// copies the translation into dst
		public void CopyTrans(Vec3 dst)
		{
			dst.Set(this.matrix[12], this.matrix[13], this.matrix[14]);
		}

		// rounds the translation down to whole units
		public void FloorTrans()
		{
			this.matrix[12] = (float)Math.Floor(this.matrix[12]);
			this.matrix[13] = (float)Math.Floor(this.matrix[13]);
			this.matrix[14] = (float)Math.Floor(this.matrix[14]);
		}

		//
		// generic math

		// dst = this * b; dst may be this or b
		public void Mult(Mat4x4 b, Mat4x4 dst)
		{
			Span<float> r = stackalloc float[16];
			for (int c = 0; c < 4; c++)
				for (int row = 0; row < 4; row++)
					r[row + c*4] = this.matrix[row] * b.matrix[c*4]
								 + this.matrix[row + 4] * b.matrix[c*4 + 1]
								 + this.matrix[row + 8] * b.matrix[c*4 + 2]
								 + this.matrix[row + 12] * b.matrix[c*4 + 3];
			r.CopyTo(dst.matrix);
		}

		// dst = this * (v, 1): the point v transformed
		public void Mult(Vec3 v, ref Vec3 dst)
		{
			if (dst == null)
				dst = new Vec3();
			float vx = v.x, vy = v.y, vz = v.z;
			dst.Set(this.matrix[0]*vx + this.matrix[4]*vy + this.matrix[8]*vz + this.matrix[12],
					this.matrix[1]*vx + this.matrix[5]*vy + this.matrix[9]*vz + this.matrix[13],
					this.matrix[2]*vx + this.matrix[6]*vy + this.matrix[10]*vz + this.matrix[14]);
		}

		/// <summary>
		/// Writes the inverse of this affine matrix (bottom row 0, 0, 0, 1, as transforms and
		/// orthographic projections are) into dst: the 3x3 part is inverted by its adjugate, in
		/// scratch, and the translation is moved back through it. A singular matrix gives the
		/// identity and false.
		/// </summary>
		public bool Inverse(Mat4x4 dst, Mat3x3 scratch)
		{
			float[] m = this.matrix;
			float[] r = scratch.matrix;
			float tx = m[12], ty = m[13], tz = m[14];

			r[0] = m[5]*m[10] - m[9]*m[6];
			r[3] = m[8]*m[6] - m[4]*m[10];
			r[6] = m[4]*m[9] - m[8]*m[5];
			r[1] = m[9]*m[2] - m[1]*m[10];
			r[4] = m[0]*m[10] - m[8]*m[2];
			r[7] = m[8]*m[1] - m[0]*m[9];
			r[2] = m[1]*m[6] - m[5]*m[2];
			r[5] = m[4]*m[2] - m[0]*m[6];
			r[8] = m[0]*m[5] - m[4]*m[1];

			float det = m[0]*r[0] + m[4]*r[1] + m[8]*r[2];
			if (det == 0.0f)
			{
				dst.Id();
				return false;
			}
			det = 1.0f / det;

			dst.Id();
			for (int c = 0; c < 3; c++)
				for (int row = 0; row < 3; row++)
					dst.matrix[row + c*4] = r[row + c*3] * det;
			dst.matrix[12] = -(dst.matrix[0]*tx + dst.matrix[4]*ty + dst.matrix[8]*tz);
			dst.matrix[13] = -(dst.matrix[1]*tx + dst.matrix[5]*ty + dst.matrix[9]*tz);
			dst.matrix[14] = -(dst.matrix[2]*tx + dst.matrix[6]*ty + dst.matrix[10]*tz);
			return true;
		}

		//
		// transformation: each overwrites the whole matrix

		public void Trans(float x, float y, float z)
		{
			this.Id();
			this.matrix[12] = x;
			this.matrix[13] = y;
			this.matrix[14] = z;
		}

		public void Trans(Vec3 trans)
		{
			this.Trans(trans.x, trans.y, trans.z);
		}

		public void Scale(Vec3 scale)
		{
			this.Id();
			this.matrix[0] = scale.x;
			this.matrix[5] = scale.y;
			this.matrix[10] = scale.z;
		}

		/* composite x/y/z axis rotation, by way of the 3x3 rotation */
		public void Rot(Vec3 radians, eRotOrder order)
		{
			Mat3x3 rm = new Mat3x3();
			rm.Rot(radians, order);
			this.Id();
			for (int c = 0; c < 3; c++)
				for (int r = 0; r < 3; r++)
					this.matrix[r + c*4] = rm.matrix[r + c*3];
		}

		/// <summary>
		/// Orthographic projection that maps left..right, bottom..top and -near..-far onto -1..1.
		/// </summary>
		public void Ortho(float left, float right, float top, float bottom, float near, float far)
		{
			this.Id();
			this.matrix[0] = 2.0f / (right - left);
			this.matrix[5] = 2.0f / (top - bottom);
			this.matrix[10] = -2.0f / (far - near);
			this.matrix[12] = -(right + left) / (right - left);
			this.matrix[13] = -(top + bottom) / (top - bottom);
			this.matrix[14] = -(far + near) / (far - near);
		}

		//
		// operators

		public static Mat4x4 operator *(Mat4x4 a, Mat4x4 b)
		{
			Mat4x4 dst = new Mat4x4();
			a.Mult(b, dst);
			return dst;
		}
	}
}
