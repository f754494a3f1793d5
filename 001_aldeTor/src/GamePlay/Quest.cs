/*
 * Tracks quests made of several counted goals. A SubQuestDefinition gives ranges, and a SubQuest
 * rolls its target count and start level from them. The SubQuest then counts matching events until
 * it completes. Quest holds up to MAX_SUBQUESTS of them, forwards each event to all, reports the
 * strongest result, and is complete once every subquest is.
 */
using System;

using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Mathematics;

namespace GamePlay
{
    public class SubQuestDefinition
    {
        public QuestType type;
        public int min_count;
        public int max_count;
        public int start_level_min;
        public int start_level_max;
        public string target;
        public string progress_marker;
        public string name;
        public string descr;
        public SpriteImage target_image;
    }

    public class SubQuest
    {
        public QuestType type;
        public int count;
        public string target;
        public string progress_marker;
        public int progress;
        public bool completed;
        public int start_level;

        public string name;
        public string descr;
        public SpriteImage target_image;

        /// <summary>
        /// A null definition leaves every field at its default, with no target image.
        /// </summary>
        public SubQuest(SubQuestDefinition definition)
        {
            if (definition == null)
            {
                return;
            }

            type = definition.type;
            target = definition.target;
            progress_marker = definition.progress_marker;

            // Both values are drawn by RandSmall between the definition's min and max.
            count = Engine.random.RandSmall(definition.min_count, definition.max_count);
            start_level = Engine.random.RandSmall(definition.start_level_min, definition.start_level_max);

            progress = 0;
            name = definition.name;
            descr = definition.descr;
            // Gets its own SpriteImage instance, filled by Set, rather than taking the
            // definition's reference.
            target_image = new SpriteImage();
            target_image.Set(definition.target_image);
        }

        /// <summary>
        /// Counts one step when both type and target match. With count 3, the third match returns
        /// Completed and later calls return NoChange. With count 0, the first match clamps progress
        /// back to 0 and completes at once.
        /// </summary>
        public QuestUpdateReturnCode UpdateProgress(QuestType quest_type, string quest_target)
        {
            QuestUpdateReturnCode retcode = QuestUpdateReturnCode.NoChange;

            if (completed)
            {
                return retcode;
            }

            if (type != quest_type)
            {
                return retcode;
            }

            if (!quest_target.Equals(target))
            {
                return retcode;
            }

            ++progress;

            retcode = QuestUpdateReturnCode.Progress;

            if (progress > count)
            {
                progress = count;
            }
            
            if ((progress == count) && (completed == false))
            {
                completed = true;
                retcode = QuestUpdateReturnCode.Completed;
            }

            return retcode;
        }

        public void MakeProgressString(ref string output)
        {
            // For example, marker "Keys " with progress 2 and count 5 appends "Keys 2/5".
            output += progress_marker + progress.ToString("0") + "/" + count.ToString("0");
        }


        
    }

    public class Quest
    {
        public const int MAX_SUBQUESTS = 6;

        /// <summary>
        /// Only the first subquest_count slots are used, and they must all be filled; the count
        /// must not exceed MAX_SUBQUESTS.
        /// </summary>
        public int subquest_count;
        public SubQuest[] subquests;
        public int rand_seed;
        public bool completed;

        public Quest()
        {
            subquest_count = 0;
            subquests = new SubQuest[MAX_SUBQUESTS];
        }

        /// <summary>
        /// Every subquest sees the event, so one event can advance several of them. The result
        /// keeps the highest of NoChange, Progress and Completed: Progress followed by Completed
        /// gives Completed, and a Completed result is never lowered.
        /// </summary>
        public QuestUpdateReturnCode UpdateProgress(QuestType type, string target)
        {
            int t;
            QuestUpdateReturnCode quc = QuestUpdateReturnCode.NoChange;
            QuestUpdateReturnCode quc2;

            for (t = 0; t < subquest_count; ++t)
            {
                quc2 = subquests[t].UpdateProgress(type, target);

                if (quc == QuestUpdateReturnCode.NoChange)
                {
                    quc = quc2;
                }
                else if ((quc == QuestUpdateReturnCode.Progress) && (quc2 == QuestUpdateReturnCode.Completed))
                {
                    quc = quc2;
                }
            }

            UpdateStatus();

            return quc;
        }

        /// <summary>
        /// With zero subquests the quest counts as completed.
        /// </summary>
        public bool UpdateStatus()
        {
            int t;
            completed = true;
            for (t = 0; t < subquest_count; ++t)
            {
                if (subquests[t].completed == false)
                {
                    completed = false;
                    break;
                }
            }

            return completed;
        }

        /// <summary>
        /// The separator goes only between entries: three subquests give two separators, and none
        /// gives an empty string.
        /// </summary>
        public void MakeProgressString(string seperator, out string output)
        {
            int t;
            output = "";

            for (t = 0; t < subquest_count; ++t)
            {
                subquests[t].MakeProgressString(ref output);

                if (t < (subquest_count - 1))
                {
                    output += seperator;
                }
            }
        }
    }
}
