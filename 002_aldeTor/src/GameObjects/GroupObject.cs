using System;

namespace aldeTor.GameObjects
{
	/**
	 * Group Object.  Used to group objects
	 * to make modular code.
	 */
	public class GroupObject : GameObject
	{
		/// <summary>
		/// Only a container; it adds nothing to GameObject.
		/// </summary>
		public GroupObject()
		{
		}
	}
}
