/*
 * A sprite object whose only added code is a constructor that calls the base constructor.
 */
using aldeTor;
using aldeTor.Scenes;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
public class KeySpriteObject : GameSpriteObject
{
	public KeySpriteObject() : base()
	{
	}
}
}
