/*
 * Adds per-level lighting effects to an ambient light while player 0 is in MaximaMash mode. Loop
 * runs the base light update, then runs MMashLightLoop only while obey_mmash_stuff is set; outside
 * that mode MMashLightLoop clears the flag and returns. Each active frame resets the light to a
 * captured gray base and the level's light_level, rolls random timings once per level, and applies
 * the first enabled effect: throb, strobe, disco hue sweep, or a palette cycle in
 * MMash_ColorCycleLoop.
 */
using aldeTor;
using aldeTor.Mathematics;
using GamePlay;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;


namespace aldeTor.GameObjects 
{
    public class GameAmbientLightObject : AmbientLightObject
    {
        public bool obey_mmash_stuff;

        /// <summary>
        /// Gray base taken from the red channel on the first active frame; while it is still zero
        /// it is read again each frame.
        /// </summary>
        float normal_val;
        public float normal_intensity;

        int color_throb_time;
        public int throb_time;
        public int strobe_time;
        public bool strobe;

        int color_cycle_time;
        int color_cycle_index;

        /// <summary>
        /// Level count the timings were rolled for; -1 makes the first active frame roll them.
        /// </summary>
        int setup_level;

        public GameAmbientLightObject()
        {
            normal_intensity = 0;
            normal_val = 0;
            color_throb_time = 0;
            setup_level = -1;
        }

        /// <summary>
        /// The countdown is 0 after setup, so the first call resets it to 500 and advances the
        /// index at once. Each palette wraps the index to its own size before picking a color.
        /// </summary>
        public void MMash_ColorCycleLoop(uint time_delta, PlayerRecord prec)
        {
            color_cycle_time -= (int)time_delta;
            if( color_cycle_time <= 0 )
            {
                color_cycle_time = 500;
                color_cycle_index++;
            }

            if( prec.mmash_lvl_info.xmas_lights )
            {
                color_cycle_index %= 2;
                if( color_cycle_index == 0 )    ambient.color.Set(2.0f, 0.5f, 0.3f);
                else                            ambient.color.Set(0.2f, 2.0f, 0.3f);
            }

            if( prec.mmash_lvl_info.halloween_lights )
            {
                color_cycle_index %= 2;
                if( color_cycle_index == 0 )    ambient.color.Set(1.0f, 0.3f, 2.0f);
                else                            ambient.color.Set(2.0f, 0.8f, 0.3f);
            }

            if( prec.mmash_lvl_info.america_lights )
            {
                color_cycle_index %= 3;
                if( color_cycle_index == 0 )    ambient.color.Set(2.5f, 0.3f, 0.3f);
                else if( color_cycle_index == 1 ) ambient.color.Set(1.0f, 1.0f, 1.0f);
                else                              ambient.color.Set(0.4f, 0.4f, 3.0f);
            }

            ambient.bake();
        }


        public void MMashLightLoop(uint time_delta)
        {
            float throb;
            PlayerRecord prec = Game.GetPlayerRecord(0);

            if( prec.play_mode != PlayMode.MaximaMash )
            {
                obey_mmash_stuff = false;
                return;
            }


            if( normal_val == 0 )
                normal_val = ambient.color.r;


            normal_intensity = prec.mmash_lvl_info.light_level;


            if( setup_level != prec.total_levels_played_since_title )
            {
                color_throb_time = Engine.random.RandSmall(500, 2500);

                throb_time = Engine.random.RandSmall(1000, 1500);
                strobe_time = 0;
                strobe = Engine.random.CoinFlip();

                color_cycle_time = 0;
                // Seeds the palette position from id and level so that lights on one level need
                // not start on the same color.
                color_cycle_index = (int)((id + prec.current_level) % 10);

                setup_level = prec.total_levels_played_since_title;
            }



            {
                // Resetting each frame keeps throb and disco changes from building on the previous
                // frame's values.
                ambient.color.Set(normal_val);
                ambient.intensity = normal_intensity;
                ambient.bake();

                off = false;

                if( prec.mmash_lvl_info.light_throbs )
                {
                    // Triangle wave: throb_time 1200 and total_time 900 give c 900 and throb 0.75,
                    // which folds to 0.25 and doubles to 0.5, so the light is at half intensity; c
                    // 600 gives full intensity.
                    int c = ((int)total_time % throb_time);
                    throb = (float)c / (float)throb_time;

                    if( throb > 0.5f )
                        throb = 1 - throb;

                    throb *= 2;

                    ambient.intensity = normal_intensity * throb;
                    ambient.bake();
                }
                else if( prec.mmash_lvl_info.strobe_light )
                {
                    strobe_time -= (int)time_delta;
                    if( strobe_time <= 0 )
                    {
                        strobe = !strobe;
                        strobe_time = Engine.random.RandSmall(250, 1000);
                    }

                    off = strobe;
                }
                else if( prec.mmash_lvl_info.disco_lights )
                {
                    int c = ((int)total_time % color_throb_time);
                    throb = (float)c / (float)color_throb_time;

                    // Hue sweeps from 0 to 360 once per period: color_throb_time 2000 and c 500
                    // give throb 0.25 and hue 90.
                    int h = (int)(360 * throb);

                    Vec3.HSVtoColor(h, 100, 100, ambient.color);
                    ambient.color.MultBy(0.75f);
                    ambient.color.AddTo(0.25f);

                    ambient.bake();
                }
                else if( prec.mmash_lvl_info.xmas_lights || prec.mmash_lvl_info.halloween_lights || prec.mmash_lvl_info.america_lights )
                {
                    MMash_ColorCycleLoop(time_delta, prec);
                }
            }
        }


        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            if( obey_mmash_stuff )
            {
                MMashLightLoop(time_delta);
            }
        }
    }
}
