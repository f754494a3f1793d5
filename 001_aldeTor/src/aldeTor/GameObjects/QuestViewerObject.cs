/*
 * Fills a quest panel once from player 0's first subquest: its name, its description, an "x count"
 * target line and the target sprite image. Setup runs after base.Loop on each frame until it
 * finishes; while the name text has no font sheet it returns without setting the flag, so it tries
 * again next frame. The kill label is removed unless the type is KillMonsters. The collect label
 * is removed unless the type is one of the two collect types.
 */
using aldeTor.GameObjects;

namespace aldeTor.GameObjects
{
    public class QuestViewerObject : SimpleTextMenuLayoutObject
    {
        private bool setup;

        public void Setup()
        {
            TextObject textObject = null;
            SpriteObject spriteObject = null;
            GamePlay.PlayerRecord playerRecord = GamePlay.Game.GetPlayerRecord(0);
            GamePlay.SubQuest subQuest = playerRecord.quest.subquests[0];
            base.FindKid("quest_name", ref textObject, 0);
            if (textObject.fontsheet_asset == null)
            {
                return;
            }
            textObject.text = subQuest.name;
            base.FindKid("quest_descr", ref textObject, 0);
            textObject.text = subQuest.descr;
            base.FindKid("quest_target_count", ref textObject, 0);
            textObject.text = "x " + subQuest.count;
            base.FindKid("quest_target_kill", ref textObject, 0);
            if (subQuest.type != GamePlay.QuestType.KillMonsters)
            {
                textObject.Kill();
            }
            base.FindKid("quest_target_collect", ref textObject, 0);
            if (subQuest.type != GamePlay.QuestType.CollectTreasures && subQuest.type != GamePlay.QuestType.CollectMonsterHides)
            {
                textObject.Kill();
            }
            base.FindKid("quest_target", ref spriteObject, 0);
            spriteObject.image.Set(subQuest.target_image);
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
