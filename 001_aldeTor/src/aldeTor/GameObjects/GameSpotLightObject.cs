/*
 * Runs spot lights that follow a sprite by id, using the same find-or-kill and position-copy rules
 * as the point lights. CompassLightObject aims its beam in the XY plane toward the "key" scene
 * actor while the player holds no keys, and toward "door" otherwise. It also pulses its intensity
 * and radius on a 10-second cycle.
 */
using System;
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Scenes;

namespace aldeTor.GameObjects
{
    public class GameSpotLightObject : SpotLightObject
    {
        public uint game_sprite_id;
        public bool attach_to_game_sprite;
        
        public GameSpotLightObject()
        {
        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            GameObject gsprite = null;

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
                    position.Set(tgsprite.mat.x, tgsprite.mat.y, tgsprite.mat.z);
                }
            }
        }
    }

    public class CompassLightObject : GameSpotLightObject
    {
        Vec3 tmp;

        public CompassLightObject()
        {
            tmp = new Vec3();
        }

        public override void Loop(uint time_delta)
        {
            GameObject ro = null;
            SpriteObject go = null;

            base.Loop(time_delta);
            GamePlay.PlayerRecord prec = GamePlay.Game.GetPlayerRecord(0);
            // Zeroing tmp means that when no target is found the beam points from the light back
            // toward the origin.
            tmp.Set(0.0f);

            if (prec.keys <= 0)
            {
                Scene.FindSceneActor<GameObject>("key", ref ro);
                if (ro != null)
                    go = (SpriteObject)ro;
            }
            else
            {
                Scene.FindSceneActor<GameObject>("door", ref ro);
                if (ro != null)
                    go = (SpriteObject)ro;
            }

            if (go != null)
                tmp.Set(go.center);

            // Zeroing z keeps the beam level. Normalize writes the unit vector into direction, and
            // the light is then pushed 8 units along it from the position base.Loop left.
            tmp.SubFrom(position);
            tmp.z = 0;

            tmp.Normalize(direction);

            tmp.Set(direction);
            tmp.MultBy(8.0f);
            position.AddTo(tmp);

            // Fades in over 0 to 1000 ms, holds from 1000 to 8000 ms, and fades out from 8000 to
            // 10000 ms. Past 10000 ms total_time is reset to 0 to restart the cycle. For example,
            // at 9000 ms t is 0.5.
            if (total_time < 1000)
            {
                float t = ((float)total_time) / 1000.0f;
                diffuse.intensity = Helpers.MathHelpers.LinearInterp(0.25f, 2.0f, t);
                falloff_radius = Helpers.MathHelpers.LinearInterp(0.0f, 240.0f, t);
            }
            else if (total_time > 10000)
            {
                total_time = 0;
            }
            else if (total_time > 8000)
            {
                float t = ((float)(total_time - 8000)) / 2000.0f;
                diffuse.intensity = Helpers.MathHelpers.LinearInterp(2.0f, 0.25f, t);
                falloff_radius = Helpers.MathHelpers.LinearInterp(240, 0.0f, t);
            }
            
        }
    }
}
