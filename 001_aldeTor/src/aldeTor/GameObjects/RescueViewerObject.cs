/*
 * Fills a rescue panel once from player 0's record, naming which boss took which friend, choosing
 * her or him, setting the friend's sprite row and showing the rescue bonus. Setup runs after
 * base.Loop on the first frame.
 */
using aldeTor.GameObjects;

namespace aldeTor.GameObjects
{
    public class RescueViewerObject : SimpleTextMenuLayoutObject
    {
        private bool setup;

        public void Setup()
        {
            TextObject textObject = null;
            SpriteObject spriteObject = null;
            GamePlay.PlayerRecord playerRecord = GamePlay.Game.GetPlayerRecord(0);
            base.FindKid("rescue_descr", ref textObject, 0);
            // The boss index is rescue_relish_level modulo boss_count; for example, level 7 with
            // boss_count 6 gives 1, and 0 or any value outside 1 to 5 takes the default line.
            int num = playerRecord.rescue_relish_level % GamePlay.Game.conf.boss_count;
            switch (num)
            {
                case 1:
                    textObject.text = "The Snakeolich has";
                    break;
                case 2:
                    textObject.text = "The Pumpkin Master has";
                    break;
                case 3:
                    textObject.text = "The Blue Dragon has";
                    break;
                case 4:
                    textObject.text = "The Stone Giants have";
                    break;
                case 5:
                    textObject.text = "The Purple Wizard has";
                    break;
                default:
                    textObject.text = "The Red Dragon has";
                    break;
            }
            textObject.text = textObject.text + " taken\nyour friend " + GamePlay.Game.conf.character_names[playerRecord.rescue_relish_current_character] + "!\n";
            // Character indices 4 to 7 get "her", and all others get "him".
            if (playerRecord.rescue_relish_current_character >= 4 && playerRecord.rescue_relish_current_character <= 7)
            {
                textObject.text += "Find her and bring her home.";
            }
            else
            {
                textObject.text += "Find him and bring him home.";
            }
            base.FindKid("rescue_target", ref spriteObject, 0);
            // The character index also selects the row of the target sprite sheet.
            spriteObject.image.row = playerRecord.rescue_relish_current_character;
            base.FindKid("rescue_bonus", ref textObject, 0);
            textObject.text = "[" + playerRecord.rescue_relish_rescue_bonus;
            this.setup = true;
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            if (!this.setup)
            {
                this.Setup();
            }
        }
    }
}
