/*
 * Holds a per-frame copy of one LightObject's light parameters for LightGroup to cull and draw.
 * Setup copies the position, direction and baked colors, then chooses the type and its extra
 * fields from the object's runtime class; cam_pos is filled later by LightGroup.SortAndCull.
 */
using aldeTor.Mathematics;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Assets;


namespace aldeTor.Render
{
	public class LightGroupNode
	{
		public uint object_id ;
		public LightGroupNodeType type ;

		/// <summary>
		/// Written by LightGroup.SortAndCull each frame; only point lights can become culled.
		/// </summary>
		public bool culled ;
		public Vec3 cam_pos ;
		public Vec3 cam_dir ;
		public Vec3 position ;
		public Vec3 direction ;
		public Vec3 ambient ;
		public Vec3 diffuse ;
		public Vec3 specular ;
		public float falloff_radius ;
		public float falloff ;
		public float falloff_exp ;
		public bool shadcast ;
		public float spot_exp ;
		public float spot_min_intensity ;
		public bool y_attenuate ;
		public LinearMapping y_attenuation ;
        public TextureAsset shadmap;
		
		public LightGroupNode ()
		{
			cam_pos = new Vec3 () ;
			cam_dir = new Vec3 () ;
			position = new Vec3 () ;
			direction = new Vec3 () ;
			ambient = new Vec3 () ;
			diffuse = new Vec3 () ;
			specular = new Vec3 () ;
			y_attenuation = new LinearMapping () ;
		}
		
		public void Setup (LightObject light_object)
		{
			object_id = light_object.id ;
			position.Set (light_object.position) ;
			direction.Set (light_object.direction) ;
			ambient.Set (light_object.ambient.baked_color) ;
			diffuse.Set (light_object.diffuse.baked_color) ;
			specular.Set (light_object.specular.baked_color) ;
			shadcast = light_object.shadcast ;
			
			// For ambient lights only the type is set. Falloff and spot values from an earlier
			// Setup on a reused node remain, but the ambient pass reads only the ambient color.
			if (light_object is PointLightObject)
			{
				type = LightGroupNodeType.Point ;
				falloff_exp = (light_object as PointLightObject).falloff_exp ;
				falloff_radius = (light_object as PointLightObject).falloff_radius ;
			}
			else if (light_object is AmbientLightObject)
			{
				type = LightGroupNodeType.Ambient ;
			}
			else if (light_object is DirLightObject)
			{
				type = LightGroupNodeType.Directional ;
				y_attenuate = (light_object as DirLightObject).y_attenuate ;
				y_attenuation.Set ((light_object as DirLightObject).y_attenuation) ;
			}
			
			// This test is separate from the chain above, so a spot light ends with type Spot even
			// if it also matched an earlier branch.
			if (light_object is SpotLightObject)
			{
				type = LightGroupNodeType.Spot ;
				falloff_exp = (light_object as SpotLightObject).falloff_exp ;
				falloff_radius = (light_object as SpotLightObject).falloff_radius ;
				spot_min_intensity = (light_object as SpotLightObject).spot_min_intensity ;
				spot_exp = (light_object as SpotLightObject).spot_exp ;
			}
		}
	}
}
