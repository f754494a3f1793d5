/*
 * Runs point lights tied to game objects. GamePointLightObject follows a sprite found by
 * game_sprite_id and kills itself once that id no longer resolves. In MaximaMash play mode it also
 * rebuilds its radius and colour every frame from the current level's light modifiers. Each
 * subclass calls base.Loop first and then animates intensity, and often radius, by stepping
 * through its static tables on a short hold_timer. Most subclasses cycle forever, while
 * PumpkinBombExplodeLightObject steps through its tables once and then kills itself.
 */
using System;
using aldeTor;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
    public class GamePointLightObject : PointLightObject
    {
        public uint game_sprite_id;
        public bool attach_to_game_sprite;
        public bool player_light;
        public bool obey_mmash_stuff;

        /// <summary>
        /// Starts at -1 so the first MMashLightLoop call always does the per-level setup. After
        /// that it holds the total_levels_played_since_title value the setup was done for.
        /// </summary>
        int setup_level;
        /// <summary>
        /// Baseline red channel captured from the diffuse colour. Zero means not captured yet, so a
        /// light whose real baseline is 0 is recaptured on every frame.
        /// </summary>
        float normal_val;
        public float normal_radius;
        public int throb_time;
        public int throb_time_offset;
        public int strobe_time;
        public bool strobe;
        int color_throb_time;
        int color_cycle_time;
        int color_cycle_index;
        
        public GamePointLightObject()
        {
            normal_val = 0;
            normal_radius = 0;
            throb_time = 0;
            strobe_time = 0;
            color_throb_time = 0;
            throb_time_offset = 0;
            player_light = false;
            setup_level = -1;
        }

        /// <summary>
        /// Every 500 ms of accumulated time_delta the palette index advances by one, then wraps to
        /// the size of the active holiday palette. Because color_cycle_time starts at 0, the first
        /// call advances at once. For example, an index seeded at 7 with xmas lights becomes 8 % 2
        /// = 0, which gives the first colour.
        /// </summary>
        public void MMash_ColorCycleLoop(UInt32 time_delta, GamePlay.PlayerRecord prec)
        {
            color_cycle_time -= (int)time_delta;
            if (color_cycle_time <= 0)
            {
                color_cycle_time = 500;
                color_cycle_index++;
            }

			if (prec.mmash_lvl_info.xmas_lights)
            {
                color_cycle_index %= 2;
                if (color_cycle_index == 0)
                    diffuse.color.Set(2.0f, 0.5f, 0.3f);
                else
                    diffuse.color.Set(0.2f, 2.0f, 0.3f);
            }

			else if (prec.mmash_lvl_info.halloween_lights)
            {
                color_cycle_index %= 2;
                if (color_cycle_index == 0)
                    diffuse.color.Set(1.0f, 0.3f, 2.0f);
                else
                    diffuse.color.Set(2.0f, 0.8f, 0.3f);
            }

			else if (prec.mmash_lvl_info.america_lights)
            {
                color_cycle_index %= 3;
                if (color_cycle_index == 0)
                    diffuse.color.Set(2.5f, 0.3f, 0.3f);
                else if (color_cycle_index == 1)
                    diffuse.color.Set(1.0f, 1.0f, 1.0f);
                else
                    diffuse.color.Set(0.4f, 0.4f, 3.0f);
            }

			diffuse.bake();
        }

        public void MMashLightLoop(UInt32 time_delta)
        {
            // Only player record 0 drives these modifiers.
            GamePlay.PlayerRecord prec = GamePlay.Game.GetPlayerRecord(0);

            // Leaving MaximaMash clears obey_mmash_stuff, so Loop stops calling this method, and
            // nothing here sets the flag again.
            if (prec.play_mode != GamePlay.PlayMode.MaximaMash)
            {
                obey_mmash_stuff = false;
                return;
            }

            // Baselines are captured on the first run, before any modifier has changed radius or
            // colour.
            if (this.normal_radius == 0)
                this.normal_radius = this.falloff_radius;
            if (this.normal_val == 0)
                this.normal_val = diffuse.color.r;

            // Runs once per level. It re-rolls the throb periods and the starting strobe state,
            // and a player light never starts strobed. Seeding color_cycle_index from id plus
            // current_level, mod 10, puts lights out of phase with each other.
            if (setup_level != prec.total_levels_played_since_title)
            {
                this.color_throb_time = Engine.random.RandSmall(750, 2000);
                this.throb_time = Engine.random.RandSmall(750, 2000);
                this.strobe_time = 0;
                this.strobe = Engine.random.CoinFlip();

                if (player_light)
                    strobe = false;

                color_cycle_time = 0;
                color_cycle_index = (int)(((long)this.id + prec.current_level) % 10);

                setup_level = prec.total_levels_played_since_title;
            }

            // Every frame the light is restored to its baseline radius, a grey colour from
            // normal_val, and on. Without this reset, effects such as MultBy(0.3f) would compound
            // from one frame to the next.
            this.falloff_radius = this.normal_radius;
			this.diffuse.color.Set(this.normal_val);
            this.off = false;

			if (this.player_light)
                this.shadcast = true;

			// This is a triangle wave over throb_time. With throb_time 1000 and t 750, j goes
			// 0.75, then 0.25, then 0.5, so the radius is 0.01 + (normal_radius - 0.01) * 0.5. The
			// radius peaks at half a period and falls to 0.01 at the period edges.
			if (prec.mmash_lvl_info.light_throbs)
			{
				int t = (int)this.total_time + throb_time_offset;
				t = (int)(t % throb_time);
                
				float j = ((float)t) / ((float)throb_time);

				if (j > 0.5f)
					j = 1.0f - j;
                j *= 2;
				float tmp_r = 0.01f;

                this.falloff_radius = tmp_r + (this.normal_radius - tmp_r) * j;
            }

			else if (prec.mmash_lvl_info.strobe_light)
			{
				// Each expiry toggles strobe, which becomes the off state. Player lights re-roll a
				// shorter toggle interval than other lights.
				this.strobe_time -= (int)time_delta;
                if (this.strobe_time <= 0)
                {
                    this.strobe = !this.strobe;
                    if (this.player_light)
                        this.strobe_time = Engine.random.RandSmall(250, 500);
                    else
                        this.strobe_time = Engine.random.RandSmall(250, 1000);
                }
                this.off = this.strobe;
            }

			else if (prec.mmash_lvl_info.disco_lights)
			{
                // The hue sweeps 0 to 359 degrees over color_throb_time ms. Scaling by 3/4 and
                // then adding 1/4 lifts every channel by a floor of 0.25 over the scaled value.
                int t = (int)this.total_time % color_throb_time;
                float j = ((float)t) / ((float)color_throb_time);
                int deg = (int)(360.0f * j);
                Vec3.HSVtoColor(deg, 100, 100, this.diffuse.color);
                this.diffuse.color.MultBy(3.0f / 4.0f);
                this.diffuse.color.AddTo(1.0f / 4.0f);
            }

			else if (prec.mmash_lvl_info.xmas_lights || prec.mmash_lvl_info.america_lights || prec.mmash_lvl_info.halloween_lights)
                MMash_ColorCycleLoop(time_delta, prec);

			else if (this.player_light)
			{
                if (prec.mmash_lvl_info.half_light)
                    this.falloff_radius = this.normal_radius * 0.5f;
                else if (prec.mmash_lvl_info.double_light)
                    this.falloff_radius = this.normal_radius * 3;
                else if (prec.mmash_lvl_info.no_shadows)
                    shadcast = false;
                else if (prec.mmash_lvl_info.wandering_torches)
                    this.falloff_radius = 16.0f;
            }

			else if (prec.mmash_lvl_info.wandering_torches)
			{
                if (!(this is TorchPointLightObject))
                    base.Kill();
            }
            else
            {
                obey_mmash_stuff = false;
            }

			// These multipliers apply on top of whichever branch set the colour, including the
			// disco and holiday colours.
			if (prec.mmash_lvl_info.dim_lights)
				this.diffuse.color.MultBy(0.3f);
			else if (prec.mmash_lvl_info.bright_lights)
				this.diffuse.color.MultBy(5.0f);

			this.diffuse.bake();
        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            // The MaximaMash pass runs before the attachment step, so that step's position copy is
            // never overridden here.
            if (this.obey_mmash_stuff)
                this.MMashLightLoop(time_delta);

            GameObject gsprite = null;

            // An id of 0 means the light is unattached. A nonzero id that no longer resolves kills
            // the light and skips the rest of the update.
            if (game_sprite_id != 0)
            {
                if (!GameObject.FindObject<GameObject>(game_sprite_id, ref gsprite))
                {
                    Kill();
                    return;
                }
                if (attach_to_game_sprite && gsprite is TransformObject)
                {
                    TransformObject tgsprite = (TransformObject)gsprite;
                    // Only the translation of the sprite's matrix is copied; its rotation is not.
                    position.Set(tgsprite.mat.x, tgsprite.mat.y, tgsprite.mat.z);
                }
            }
        }

    }


    /// <summary>
    /// Torch light, which obeys MaximaMash modifiers by default. Over appear_time ms its radius
    /// moves between start_radius and end_radius, and afterwards it flickers through its intensity
    /// table.
    /// </summary>
    public class TorchPointLightObject : GamePointLightObject
    {
        public static float[] intensities = { 0.9f, 0.95f, 0.91f, 0.94f };
        public static int intensities_count = 4;

        float start_radius;
        float end_radius;
        int appear_time;
        int appear_timer;
        int hold_timer;
        int intensity;



        public TorchPointLightObject()
        {
            start_radius = 10.0f;
            end_radius = 100.0f;
            appear_time = 300;
            appear_timer = appear_time;

			this.obey_mmash_stuff = true;
        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            // The base update, including any throb, runs first, so during the appear phase the
            // radius set here wins.
            if (appear_timer > 0)
            {
                appear_timer -= (int)time_delta;
                appear_timer = Math.Max(appear_timer, 0);
                float tf = ((float)appear_timer) / ((float)appear_time);
                // tf is the remaining fraction of appear_timer, falling from 1 to 0.
                this.falloff_radius = Helpers.MathHelpers.LinearInterp(this.end_radius, this.start_radius, tf);

                if (appear_timer == 0)
                {
                    // The offset is chosen so that (total_time + throb_time_offset) % throb_time
                    // equals throb_time / 2, the throb peak. For example, with throb 1000 and
                    // total_time 1234, the offset is 1000 - 234 + 500 = 1266, and the sum 2500 %
                    // 1000 gives 500. The throb therefore continues from full end_radius without a
                    // jump.
                    if (throb_time > 0)
                    {
                        this.throb_time_offset = (int)(this.throb_time - ((int)this.total_time % this.throb_time));
                        this.throb_time_offset += this.throb_time / 2;
                        this.normal_radius = this.end_radius;
                    }
                }

            }
            else
            {
                // A throb_time of 0 means the throb setup never ran, so the radius is held at
                // end_radius.
                if (this.throb_time == 0)
                    this.falloff_radius = this.end_radius;
            }


            // hold_timer starts at 0, so the first frame steps at once. Each hold then lasts 40 ms
            // plus a random multiple of 5.
            hold_timer -= (int)time_delta;
            if (hold_timer < 0)
            {
                hold_timer = 40 + (5 * Engine.random.RandSmall(0, 6));
                intensity = (intensity + 1) % intensities_count;
                diffuse.intensity = intensities[intensity];
                diffuse.bake();
            }
        }
    }



    /// <summary>
    /// Flickers intensity and radius together. The two 4-entry tables advance in lockstep on each
    /// hold expiry.
    /// </summary>
    public class LightningLightObject : GamePointLightObject
    {
        public static float[] intensities = { 0.9f, 1.1f, 1.0f, 1.2f };
        public static int intensities_count = 4;
        public static int[] radii = { 15,17,14,16 };
        public static int radii_count = 4;

        int hold_timer;
        int intensity;
        int radius;

        public LightningLightObject()
        {

        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            hold_timer -= (int)time_delta;
            if (hold_timer < 0)
            {
                hold_timer = 35 + (5 * Engine.random.RandSmall(0, 6));
                intensity = (intensity + 1) % intensities_count;
                radius = (radius + 1) % radii_count;
                falloff_radius = radii[radius];
                diffuse.intensity = intensities[intensity];
                diffuse.bake();
            }
        }

    }


    /// <summary>
    /// For the first 250 ms intensity ramps up from 0.2 to 1.0. The early return delays the table
    /// flicker until that ramp ends.
    /// </summary>
    public class FlickeringLightObject : GamePointLightObject
    {
        public static float[] intensities = { 1.0f, 1.2f, 0.9f, 1.1f };
        public static int intensities_count = 4;

        int hold_timer;
        int intensity;

        public FlickeringLightObject()
        {

        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            if (total_time < 250)
            {
                float tf = ((float)total_time) / 250.0f;
                diffuse.intensity = Helpers.MathHelpers.LinearInterp(0.2f, 1.0f, tf);
                diffuse.bake();
                return;
            }

            hold_timer -= (int)time_delta;
            if (hold_timer < 0)
            {
                hold_timer = 40 + (5 * Engine.random.RandSmall(0, 4));
                intensity = (intensity + 1) % intensities_count;
                diffuse.intensity = intensities[intensity];
                diffuse.bake();
            }
        }
    }



    /// <summary>
    /// Same lockstep intensity and radius flicker as the lightning light, with a tighter radius
    /// table.
    /// </summary>
    public class FireblastLightObject : GamePointLightObject
    {
        public static float[] intensities = { 1.0f, 1.1f, 1.0f, 1.2f };
        public static int intensities_count = 4;
        public static int[] radii = { 17, 16, 15, 16 };
        public static int radii_count = 4;
        

        int hold_timer;
        int intensity;
        int radius;

        public FireblastLightObject()
        {

        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            hold_timer -= (int)time_delta;
            if (hold_timer < 0)
            {
                hold_timer = 35 + (5 * Engine.random.RandSmall(0, 6));
                intensity = (intensity + 1) % intensities_count;
                radius = (radius + 1) % radii_count;
                falloff_radius = radii[radius];
                diffuse.intensity = intensities[intensity];
                diffuse.bake();
            }
        }
    }



    /// <summary>
    /// One-shot explosion flash with a fixed orange colour, no shadows and a static position. Both
    /// indices advance once every 100 ms; after the fourth step they reach 4 and the light kills
    /// itself, roughly 400 ms after it starts.
    /// </summary>
    public class PumpkinBombExplodeLightObject : GamePointLightObject
    {
        public static float[] intensities = { 1.0f, 1.5f, 1.0f, 0.5f };
        public static int intensities_count = 4;
        public static int[] radii = { 16, 20, 14, 10 };
        public static int radii_count = 4;

        int hold_timer;
        int intensity;
        int radius;

        public PumpkinBombExplodeLightObject()
        {
            radius = 0;
            intensity = 0;
            hold_timer = 100;

            shadcast = false;
            
            diffuse.color.r = 1.2f;
            diffuse.color.g = 0.85f;
            diffuse.color.b = 0.4f;
            this.falloff_radius = 16.0f;
            this.falloff_exp = 0.85f;
            this.static_position = true;
        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            hold_timer -= (int)time_delta;
            if (hold_timer < 0)
            {
                hold_timer = 100;
                intensity++;
                radius++;
            }

            // The bounds checks keep the table reads inside the arrays on the frame the index runs
            // past the end.
            if (radius < radii_count)
                falloff_radius = radii[radius];
            if (intensity < intensities_count)
            {
                diffuse.intensity = intensities[intensity];
                diffuse.bake();
            }


            if (intensity >= intensities_count || radius >= radii_count)
            {
                this.Kill();
            }
        }
    }

    /// <summary>
    /// Same 250 ms fade-in as the flickering light, followed by lockstep intensity and radius
    /// flicker.
    /// </summary>
    public class PumpkinBombLightObject : GamePointLightObject
    {
        public static float[] intensities = { 1.0f, 1.2f, 0.9f, 1.1f };
        public static int intensities_count = 4;
        public static int[] radii = { 10, 12, 9, 13 };
        public static int radii_count = 4;

        int hold_timer;
        int intensity;
        int radius;

        public PumpkinBombLightObject()
        {

        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);


            if (total_time < 250)
            {
                float tf = ((float)total_time) / 250.0f;
                diffuse.intensity = Helpers.MathHelpers.LinearInterp(0.2f, 1.0f, tf);
                diffuse.bake();
                return;
            }

            hold_timer -= (int)time_delta;
            if (hold_timer < 0)
            {
                hold_timer = 40 + (5 * Engine.random.RandSmall(0, 4));
                intensity = (intensity + 1) % intensities_count;
                radius = (radius + 1) % radii_count;
                falloff_radius = radii[radius];
                diffuse.intensity = intensities[intensity];

                diffuse.bake();
            }
        }
    }


    /// <summary>
    /// Intensity steps every 50 ms. The light is then nudged 3 units up from wherever base.Loop
    /// left it; if the wanderer is flipped it is moved 3 units down instead, and it dies with the
    /// wanderer.
    /// </summary>
    public class PumpkinDemonLightObject : GamePointLightObject
    {
        public static float[] intensities = { 1.0f, 1.2f, 0.8f, 1.3f };
        public static int intensities_count = 4;

        int hold_timer;
        int intensity;

        public PumpkinDemonLightObject()
        {

        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);


            hold_timer -= (int)time_delta;
            if (hold_timer < 0)
            {
                hold_timer = 50;
                intensity = (intensity + 1) % intensities_count;
                diffuse.intensity = intensities[intensity];
                diffuse.bake();
            }

            position.y += 3.0f;

            WandererObject w = null;
            if (GameObject.FindObject<WandererObject>(game_sprite_id, ref w))
            {
                if (w.image.flip_y)
                    position.y -= 6;
                if (w.is_dead)
                    this.Kill();
            }
        }
    }

    /// <summary>
    /// Brighter, wider flicker. Each hold lasts 48 ms plus a random multiple of 16.
    /// </summary>
    public class MagicBlastLightObject : GamePointLightObject
    {
        public static float[] intensities = { 1.5f, 1.8f, 1.4f, 1.9f };
        public static int intensities_count = 4;
        public static int[] radii = { 22, 24, 21, 26 };
        public static int radii_count = 4;

        int hold_timer;
        int intensity;
        int radius;

        public MagicBlastLightObject()
        {

        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            hold_timer -= (int)time_delta;
            if (hold_timer < 0)
            {
                hold_timer = 48 + (16 * Engine.random.RandSmall(0, 3));
                intensity = (intensity + 1) % intensities_count;
                radius = (radius + 1) % radii_count;
                falloff_radius = radii[radius];
                diffuse.intensity = intensities[intensity];
                diffuse.bake();
            }
        }
    }
}
