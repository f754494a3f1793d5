/*
 * Describes a render target and binds it on the graphics device. Callers fill the public fields,
 * then call Initialize. Initialize turns zero sizes into the screen size, caps surface_count at
 * MaxSurfaces and builds the hardware objects. An on-screen target uses the screen's framebuffer.
 * An offscreen target gets a new FrameBuffer with at most one colour texture, registered in the
 * engine's assets, plus an optional depth buffer. The Use overloads turn surface names into
 * indexes and end in hw_use, which sets the framebuffer and a full-size viewport.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace aldeTor.Render
{
	public class RenderTarget
	{
		const int MaxSurfaces = 8 ;
		
		public Boolean offscreen ;
		public String name ;
		public int width ;
		public int height ;

		public int surface_count ;
		public RenderTargetFormat[] surface_formats ;
		public String[] surface_names ;
		
		public Boolean has_depth ;
		public RenderTargetFormat depth_format ;
		
		public aldeTor.Assets.dornenoTextureFilterMode filter_mode ;
		public aldeTor.Assets.dornenoTextureWrapMode wrap_mode ;
		
		public List<aldeTor.Assets.TextureAsset> surfaces ;
		public aldeTor.Assets.TextureAsset depth_buffer ;
		/// <summary>
		/// Scratch index array shared by the Use overloads instead of being allocated on each call.
		/// </summary>
		int[] use_surfaces ;

		
		// PSM specific
		public FrameBuffer fb ;
		
		DepthBuffer PSM_depth_buffer ;
		    
		public RenderTarget() 
		{
			surface_formats = new RenderTargetFormat[MaxSurfaces] ;
			surface_names = new String[MaxSurfaces] ;
			use_surfaces = new int[MaxSurfaces];
	
			surface_count = 0 ;
			filter_mode = aldeTor.Assets.TextureAsset.dflt_filter_mode ;
			wrap_mode = aldeTor.Assets.TextureAsset.dflt_wrap_mode ;

		}
		
		public void Initialize() 
		{
		    if (width == 0)
		        width = Engine.ScreenWidth;
		    if(height == 0)
		        height = Engine.ScreenHeight;
		        
		    // A count above MaxSurfaces (8) is cut to 8, because the format and name arrays only
		    // hold 8 entries.
		    if (surface_count > MaxSurfaces) {
		        surface_count = MaxSurfaces ;
            }
                        
		    hw_initialize() ;
		}
		
		public int GetSurfaceIndex(string name) 
		{
			if (surface_count <= 1) {
				// named surface doesn't exist, or exist and there is only one surface.
				return 0 ;
			}

			if (String.IsNullOrEmpty(name)) {
				return 0 ;
			}

			// Builds the same name that hw_initialize gives each surface texture. For example,
			// target "main" and surface "color" give "rt.main.color". A name that isn't found
			// falls back to index 0.
			string surface_name = "rt." + this.name + "." + name ;
			for(int i = 0; i < surfaces.Count; i++) {
				if (surfaces[i].name.Equals(surface_name)) {
					return i ;
				}
			}
			
			return 0 ;
		}
		
		public void Use(String surface)
		{
			Use(GetSurfaceIndex(surface)) ;
		}
		
		public void Use(int surface)
		{
			// A single surface goes in slot 0 and is passed on with a count of 1.
			use_surfaces[0] = surface ;
			Use(1, use_surfaces) ;
		}
		
		public void Use(int count, String[] surface_names)
		{
			// The loop covers every given name, not just count of them. More than 8 names will not
			// fit in use_surfaces.
			for(int i = 0; i < surface_names.GetLength(0); i++) {
				use_surfaces[i] = GetSurfaceIndex(surface_names[i]) ;
			}
			Use(count, use_surfaces) ;
		}

		public void Use(int count, int[] surface_indexes)
		{
		    hw_use(count, surface_indexes) ;
		}
		
		PixelFormat RenderTargetFormatToInternalFormat(RenderTargetFormat format) 
		{
			// Any format not listed below stays Rgba. Rgb8 also maps to Rgba, because no
			// three-channel pixel format is used here.
			PixelFormat pixel_format = PixelFormat.Rgba ;
			switch(format) {
			case RenderTargetFormat.R8:
			    pixel_format = PixelFormat.Luminance ;
			    break ;
			case RenderTargetFormat.Rg8:
			    pixel_format = PixelFormat.LuminanceAlpha ;
			    break ;
			case RenderTargetFormat.Rgb8:
			    pixel_format = PixelFormat.Rgba ;
			    break ;
			case RenderTargetFormat.Rgba8:
			    pixel_format = PixelFormat.Rgba ;
			    break ;
			case RenderTargetFormat.Depth16:
			    pixel_format = PixelFormat.Depth16 ;
			    break ;
			case RenderTargetFormat.Depth24:
			    pixel_format = PixelFormat.Depth24 ;
			    break ;
			}
				return pixel_format ;
		}
		private void hw_initialize() 
		{		
		    PSM_depth_buffer = null ;

		    // backbuffer 
		    if (!offscreen) {
			    // An on-screen target always takes the screen size, even if width and height were
			    // set beforehand.
			    fb = Engine.render.graphics.Screen ;
				width = Engine.ScreenWidth ;
				height = Engine.ScreenHeight ;
				return ;
		    }
		    
		    // offscreen buffer
		    surfaces = new List<aldeTor.Assets.TextureAsset>() ;
		    
		    if (surface_count > 0) {
		        // Only the first colour surface is created, and surface_count drops to 1 even when
		        // more formats were set.
		        surface_count = 1 ;
		        surfaces.Add(new aldeTor.Assets.TextureAsset()) ;	
		        surfaces[0].src_filename = "";
		        surfaces[0].width = width ;
		        surfaces[0].height = height ;
		        surfaces[0].format = RenderTargetFormatToInternalFormat(surface_formats[0]) ;
		        surfaces[0].name = "rt." + name + "." + surface_names[0]; 
		        surfaces[0].options = PixelBufferOption.Renderable ; 
		        surfaces[0].filter_mode = filter_mode ;
		        surfaces[0].wrap_mode = wrap_mode ;
		        surfaces[0].Initialize() ;
		        Engine.assets.Add(surfaces[0]) ;
		    }
		    
		    if (has_depth) {   
		        PSM_depth_buffer = new DepthBuffer(width, height, RenderTargetFormatToInternalFormat(depth_format)) ;
		    }
		       	    
		    fb = new FrameBuffer();
		    
		    if (surface_count > 0) {
			    fb.SetColorTarget(surfaces[0].PSM_Texture2D, 0);
		    }
		    
		    if (has_depth) {
			    fb.SetDepthTarget(PSM_depth_buffer);
		    }
		    
		    // If the device reports the framebuffer as incomplete, fb is left null.
		    if (!fb.Status)
		    {
		    	fb = null ;
		    }
		}
		
		private void hw_use(int count, int[] surface_indexes) 
		{
			Engine.render.graphics.SetFrameBuffer(fb) ;
			Engine.render.graphics.SetViewport(0, 0, width, height) ;

		}

	} ;
}
