using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	/**
	 * TransformObject.  Used to place and orient a game object.
	 *
	 * members:
	 *   mat -- TransformMatrix
	 *          applications should use the Mathematics.Mat4x4 part of
	 *          the mat object.
	 */
	public class TransformObject : GameObject
	{
		/// <summary>
		/// mat is set in the constructor, so it is never null for BuildTransform.
		/// </summary>
		public TransformObject()
		{
			this.mat = new aldeTor.Mathematics.Mat4x4();
		}
		public aldeTor.Mathematics.Mat4x4 mat;
	}
}
