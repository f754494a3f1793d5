using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Render;

namespace aldeTor.GameObjects
{
	/** Text justification for TextObject and TrueTypeTextObject
	  */
	public class TextJustification
	{
		public TextJustification()
		{
			this.horz = eTextHorzJustify.Left;
			this.vert = eTextVertJustify.Center_of_FirstLine;
		}
		
		public eTextHorzJustify horz;
		public eTextVertJustify vert;
		
		/// <summary>
		/// Copy writes into dst, while Set reads from src.
		/// </summary>
		public void Copy(TextJustification dst)
		{
			dst.horz = this.horz;
			dst.vert = this.vert;
		}
		
		public void Set(TextJustification src)
		{
			this.horz = src.horz;
			this.vert = src.vert;
		}
	}
	
	/**
	 * TextObject: Render bitmap font text
	 */
	public class TextObject : RenderObject
	{
		public string fontsheet;
		public FontSheetAsset fontsheet_asset;
		public string text;
		public TextJustification justification;
		
		public TextObject()
		{
			justification = new TextJustification();
		}
		
		public override void Dispose()
		{
			base.Dispose();
			fontsheet_asset = null;
		}
		
		public void UpdatePivot()
		{
		}
		/**
		 * This allows you to change fonts of objects in your scene,
		 * for example for transitions or HUD.
		 */
		public bool SetFontSheet(string fontsheet)
		{
			// Only a successful lookup records the name; a failure keeps the old fontsheet string.
			if(Engine.assets.Find<FontSheetAsset>(
				fontsheet, ref this.fontsheet_asset))
			{
				this.fontsheet = fontsheet;
				return true;
			}
				
			return false;
		}
		
		/**
		 * This allows dynamic creation of objects, at the expense of
		 * real-time loop speed.  if you know what you're doing, clear
		 * the state before using this method.
		 *
		 * you can use this to set fonts on the fly
		 */
		public override void Loop(uint time_delta)
		{
			// The lookup is retried every frame until the font loads; rendering still proceeds
			// without it.
			if(this.fontsheet_asset == null)
			{
				this.SetFontSheet(this.fontsheet);
			}
			
			base.Loop(time_delta);
		}
	}
	
	/**
	 * TrueTypeTextObject: Render TrueType font text
	 */
	public class TrueTypeTextObject : RenderObject
	{
		public string ttf;
		public TrueTypeFontAsset ttf_asset;
		public string text;
		public TextJustification justification;
		
		public TrueTypeTextObject()
		{
			this.justification = new TextJustification();
		}
		
		public override void Dispose()
		{
			base.Dispose();
			this.ttf_asset = null;
		}
		
		public void UpdatePivot()
		{
		}
		/**
		 * This allows you to change fonts of objects in your scene,
		 * for example for transitions or HUD.
		 */
		public bool SetFont(string ttf)
		{
			// Only a successful lookup records the name.
			if(Engine.assets.Find<TrueTypeFontAsset>(
				ttf, ref this.ttf_asset))
			{
				this.ttf = ttf;
				return true;
			}
				
			return false;
		}
		
		/**
		 * This allows dynamic creation of objects, at the expense of
		 * real-time loop speed.  if you know what you're doing, clear
		 * the state before using this method.
		 *
		 * you can use this to set fonts on the fly
		 */
		public override void Loop(uint time_delta)
		{
			// Retried every frame until the font asset is found.
			if(this.ttf_asset == null)
			{
				this.SetFont(this.ttf);
			}
			
			base.Loop(time_delta);
		}
	}
	
}
