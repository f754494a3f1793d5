/*
 * Light types that submit themselves to the renderer's queue on every Loop. Each light has
 * diffuse, specular and ambient channels whose baked_color is color times intensity, refreshed by
 * bake. Point, directional and spot lights copy their position from the translation of their built
 * transform. Point lights can skip the position or color refresh when marked static; the others
 * refresh every frame.
 */
using aldeTor.Mathematics;
using aldeTor.Helpers;

namespace aldeTor.GameObjects
{
	public class LightColorChannel
	{
		public Vec3 color;
		public float intensity;

		public Vec3 baked_color;

		public LightColorChannel()
		{
			color = new Vec3(0f);
			intensity = 1f;
			baked_color = new Vec3(0f);
			bake();
		}

		/// <summary>
		/// Color (1, 0.5, 0) with intensity 2 bakes to (2, 1, 0).
		/// </summary>
		public void bake()
		{
			baked_color.SetMult(color, intensity);
		}
	}

	public class LightObject : GameObject
	{
		public bool off;

		public Mat4x4 object_matrix;

		public bool shadcast;

		public Vec3 position;
		public Vec3 direction;

		public LightColorChannel diffuse;
		public LightColorChannel specular;
		public LightColorChannel ambient;

		public string render_layer;
		public string light_group;

		public LightObject()
		{
			render_layer = "main";
			light_group = "default";

			position = new Vec3();
			direction = new Vec3(0f, 0f, -1f);
			diffuse = new LightColorChannel();
			specular = new LightColorChannel();
			ambient = new LightColorChannel();

			object_matrix = new Mat4x4();
		}

		public override void Dispose()
		{
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			// The light is queued on every Loop, so the renderer sees it for each frame in which
			// it loops.
			Engine.render.render_queue.Add(this);
		}
	}

	public class PointLightObject : LightObject
	{
		public float falloff_radius;
		public float falloff_exp;

		public bool static_position;
		public bool static_color;

		public PointLightObject()
			: base()
		{
			falloff_exp = 1f;
			falloff_radius = 10f;
			static_color = false;
			static_position = false;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public void UpdateObjMatrix()
		{
			BuildTransform(ref object_matrix);
			object_matrix.CopyTrans(position);
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			// A static point light never rebuilds its matrix, so position keeps whatever value it
			// already has.
			if (static_position == false) UpdateObjMatrix();

			// A static color is still baked once on the first update, so baked_color is never left
			// unset.
			if (static_color == false || updates == 1)
			{
				diffuse.bake();
				specular.bake();
				ambient.bake();
			}
		}
	}

	public class AmbientLightObject : LightObject
	{
		public AmbientLightObject()
			: base()
		{

		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			// Only the ambient channel is baked for this light type.
			ambient.bake();
		}
	}


	public class DirLightObject : LightObject
	{
		public bool y_attenuate;
		public LinearMapping y_attenuation;

		public DirLightObject()
			: base()
		{
			y_attenuation = new LinearMapping();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public void UpdateObjMatrix()
		{
			BuildTransform(ref object_matrix);
			object_matrix.CopyTrans(position);
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			UpdateObjMatrix();

			diffuse.bake();
			specular.bake();
			ambient.bake();
		}
	}

	public class SpotLightObject : LightObject
	{
		public float falloff_radius;
		public float falloff_exp;
		public float spot_exp;
		public float spot_min_intensity;

		public bool transform_direction;

		public SpotLightObject()
			: base()
		{
			falloff_exp = 1f;
			falloff_radius = 10f;
			spot_exp = 4f;
			spot_min_intensity = 0f;
			transform_direction = false;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public void UpdateObjMatrix()
		{
			BuildTransform(ref object_matrix);
			object_matrix.CopyTrans(position);
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			UpdateObjMatrix();

			diffuse.bake();
			specular.bake();
			ambient.bake();
		}
	}
}
