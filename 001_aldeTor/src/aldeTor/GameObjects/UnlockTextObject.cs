/*
 * Shows an "… Unlocked!" message naming the play mode the player unlocked most recently. The text
 * is filled in on a Loop only while it is empty, so it is built once and then kept.
 */
using System;
using Sce.PlayStation.Core.Graphics;
using aldeTor;
using aldeTor.Scenes;
using aldeTor.Assets;
using aldeTor.Mathematics;
using mat=aldeTor.Mathematics;
using GamePlay;

namespace aldeTor.GameObjects
{
public class UnlockTextObject:TextObject
{
    public override void Loop (uint time_delta)
    {
        PlayerRecord pr = Game.GetPlayerRecord (0);
        if(string.IsNullOrEmpty(text)) {
            // Display names differ from the enum names for some modes, such as Practice, which
            // shows as "Practice Formula". A mode not listed leaves only " Unlocked!".
            switch(pr.last_mode_unlocked) {
            case PlayMode.WeakSauce:
                text = "Weak Sauce";
                break;
            case PlayMode.ActionRecipe:
                text = "Action Recipe";
                break;
            case PlayMode.Practice:
                text = "Practice Formula";
                break;
            case PlayMode.AdventureMix:
                text = "Adventure Mix";
                break;
            case PlayMode.RescueRelish:
                text = "Rescue Relish";
                break;
            case PlayMode.DarkRoast:
                text = "Dark Roast";
                break;
            case PlayMode.SoulSuccor:
                text = "Soul Succor";
                break;
            case PlayMode.MaximaMash:
                text = "Maxima Mash";
                break;
            case PlayMode.BossBlend:
                text = "Boss Blend";
                break;
            }
            text += " Unlocked!";
        }
        base.Loop (time_delta);
    }
}
}
