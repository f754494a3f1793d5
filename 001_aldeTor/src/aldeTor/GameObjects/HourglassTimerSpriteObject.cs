/*
 * Draws an hourglass icon at a fixed local offset while the player's hourglass timer is positive,
 * and kills itself once the timer reaches zero. The sprite column advances with the number of
 * hourglass pings.
 */
using Sce.PlayStation.Core.Graphics;
using aldeTor;
using aldeTor.Scenes;
using aldeTor.Assets;
using aldeTor.Mathematics;
using mat=aldeTor.Mathematics;
using GamePlay;

namespace aldeTor.GameObjects
{
public class HourglassTimerSpriteObject:SpriteObject
{
    public override void Loop (uint time_delta)
    {
        mat.x = 0.0f;
        mat.y = 58.0f;
        mat.z = -10.0f;
        PlayerRecord pr = Game.GetPlayerRecord (0);
        if (pr.hourglass_timer <= 0) {
            Kill();
            return;
        }
        int step = Game.conf.hourglass_max_time / 10;
        int ping = (Game.conf.hourglass_max_time - pr.hourglass_timer) / step;
        ping = pr.hourglass_pings;
        // The column is 11 plus the ping count, so 2 pings gives column 13. At 5 pings it goes
        // back to column 11, flipped vertically.
        image.row = 13;
        image.colomn = 11 + ping;
        if (ping == 5) {
            image.colomn = 11;
            image.flip_y = true;
        }
        UpdateObjMatrix ();
        base.Loop (time_delta);
    }
}
}
