/*
 * Pairs a page's text with a SpriteImage; it holds data only and has no behavior.
 */
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

using aldeTor;
using aldeTor.Scenes;
using aldeTor.Assets;
using aldeTor.Mathematics;
using mat=aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
public class UiTextBoxPage
{
    public string text;
    public SpriteImage image;
}
}
