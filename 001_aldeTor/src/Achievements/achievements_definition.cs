/*
 * Checks game events against achievement rules read from key/value text files and records each
 * rule's progress. AchievementDefinition holds one rule's criteria and tests a single event
 * against them. A test either counts the event toward target_count or, for multi-kill rules, marks
 * the rule achieved outright. AchievementDefinitions loads all rules; each of its dispatchers
 * walks the rules listening for that event, fetches the rule's progress by name from
 * AchievementsProgress, skips rules already achieved and calls the matching test. A test returning
 * true is passed to UpdateOnlineData, and a rule that becomes achieved is appended to completed
 * and an upload is requested. LoadDefinitions must run first, because dispatch walks
 * definitions_by_name, which it builds.
 */
using System;
using System.Collections.Generic;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Helpers;

namespace Achievements
{
    /// <summary>
    /// Selects which dispatcher in AchievementDefinitions feeds a rule; each non-None value has
    /// exactly one dispatcher, and a rule left at None never receives events.
    /// </summary>
    public enum AchievementUpdateEvent
    {
        None = 0,
        KillMonster = 1,
        CollectTreasure = 2,
        UseItem = 3,
        Death = 4,
        CompleteQuest = 5,
        CompleteRescue = 6,
        EndLevel = 7
    }

    /// <summary>
    /// Only ReachLevel_Specific_Mode changes behaviour here: UpdateProgress_EndLevel then also
    /// requires the player's play mode to equal play_mode.
    /// </summary>
    public enum AchievementType
    {
        Default = 0,
        ReachLevel = 1,
        ReachLevel_Specific_Mode = 2
    }

    public enum AchievementNotificationStyle
    {
        Off = 0,
        Chime = 1,
        PopUp = 2
    }

    /// <summary>
    /// Criteria for one achievement, filled from a file by FileHelpers.LoadKeyValuePairs with '='
    /// as the separator; an empty target or secondary_target, or a false backstab or
    /// require_pumpkin, skips that check.
    /// </summary>
    public class AchievementDefinition
    {
        // Name of achievement in database
        public String name;
        // Friendly visible name
        public String fullname;
        public String description;
        /// <summary>
        /// Must equal the dispatcher's event, or this definition is never tested.
        /// </summary>
        public AchievementUpdateEvent update_event;
        public AchievementType type;
        /// <summary>
        /// Compared with the player's mode only when type is ReachLevel_Specific_Mode.
        /// </summary>
        public GamePlay.PlayMode play_mode;
        /// <summary>
        /// When non-empty, the monster or treasure name must equal it exactly, as an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public String target;
        /// <summary>
        /// Number of matching events needed; for EndLevel it is compared with levels cleared
        /// instead. A value of zero or less is met by the first counted event.
        /// </summary>
        public int target_count;
        /// <summary>
        /// When non-empty, the weapon's name must start with it, so one prefix can cover several
        /// weapon names.
        /// </summary>
        public String secondary_target;
        /// <summary>
        /// Above zero, turns a kill rule into a multi-kill rule: progress.count is never touched,
        /// and only projectile or lightning weapons can qualify.
        /// </summary>
        public int secondary_count;
        /// <summary>
        /// Power-up that UpdateProgress_UseItem must be given; compared by equality.
        /// </summary>
        public GamePlay.PowerUpType target_powerup;
        /// <summary>
        /// Requires a projectile's dir to equal the monster's dir; weapons of other kinds are not
        /// checked.
        /// </summary>
        public bool backstab;
        /// <summary>
        /// Rejects a multi-kill whose group total comes entirely from the one projectile or
        /// lightning object that scored it.
        /// </summary>
        public bool multiobject_hit_required;
        /// <summary>
        /// Requires the weapon to be a PumpkinBombObject or a FireblastObject.
        /// </summary>
        public bool require_pumpkin;
        /// <summary>
        /// Monsters that are not WandererObject count as bosses; this flag chooses which of the two
        /// kinds a rule accepts.
        /// </summary>
        public bool require_boss;
        /// <summary>
        /// Fills this object's fields from the file and returns the loader's result.
        /// </summary>
        public bool Load(String file)
        {
            bool result = FileHelpers.LoadKeyValuePairs(file, "=", this);
            return result;
        }

        /// <summary>
        /// Applies the kill filters in order and returns false at the first that fails, leaving
        /// progress untouched. True means progress changed: either a plain kill was counted or a
        /// multi-kill threshold set achieved. monster is always dereferenced, and weapon is
        /// dereferenced when secondary_target is set, so these must be non-null.
        /// </summary>
        public virtual bool UpdateProgress_KillMonster(AchievementProgressData progress, 
            GamePlay.PlayerRecord prec, 
            MonsterObject monster, 
            GameSpriteObject weapon)
        {
            if (string.IsNullOrEmpty(this.target) == false)
            {

                if (monster.name.Equals(this.target) == false)
                    return false;
            }

            if (string.IsNullOrEmpty(this.secondary_target) == false)
            {
                if (weapon.name.StartsWith(this.secondary_target) == false)
                    return false;
            }

            if (this.require_pumpkin == true)
            {
                if (!(weapon is PumpkinBombObject) && !(weapon is FireblastObject))
                    return false;
            }

            // Swap around "required"  and "not required" here for a more readable if()
            if (monster is WandererObject)
            {
                // Wanderers are the non-boss kind, so a boss-only rule rejects them.
                if (this.require_boss == true)
                    return false;
            }
            else
            {
                // Any other monster is treated as a boss and passes only rules with require_boss
                // set.
                if (this.require_boss == false)
                    return false;

                // A pumpkin bomb never counts for a boss kill, so a rule with both require_pumpkin
                // and require_boss can only be met by a FireblastObject.
                if (weapon is PumpkinBombObject)
                    return false;

            }

            // Typed views used by the backstab and multi-kill checks; each stays null for other
            // weapon kinds.
            ProjectileObject weapon_proj = null;
            if (weapon is ProjectileObject)
                weapon_proj = (ProjectileObject)weapon;

            LightningObject weapon_lightning = null;
            if (weapon is LightningObject)
                weapon_lightning = (LightningObject)weapon;

            if (this.backstab == true && weapon_proj != null)
            {
                // Both must hold the same direction value; a mismatch rejects the kill.
                if (weapon_proj.dir != monster.dir)
                    return false;
            }

            // Multi-kill path: achieved is set directly from the weapon's kill totals, and this
            // kill is not counted toward target_count.
            if (this.secondary_count > 0)
            {
                // A projectile below the threshold falls through to the final false, so nothing is
                // recorded.
                if (weapon_proj != null)
                {
                    // Total kills credited to the weapon's group, which can exceed this single
                    // object's kill_count when several objects share the group.
                    int weapon_group_score = prec.GetWeaponGroupKills(weapon_proj.weapon_group_id);
                    // Example with secondary_count 3: kill_count 3 with group total 3 is rejected
                    // when multiobject_hit_required is set and achieves otherwise; kill_count 2
                    // with group total 4 achieves either way.
                    if ((this.multiobject_hit_required == true)
                        && (weapon_group_score == weapon_proj.kill_count))
                    {
                        return false;
                    }
                    else if (weapon_proj.kill_count >= this.secondary_count
                        || weapon_group_score >= this.secondary_count)
                    {
                        progress.achieved = true;
                        return true;
                    }
                }

                if (weapon_lightning != null)
                {

                    // Same test as for projectiles, using the lightning object's own group id and
                    // kill_count.
                    int weapon_group_score = prec.GetWeaponGroupKills(weapon_lightning.weapon_group_id);
                    if ((this.multiobject_hit_required == true)
                        && (weapon_group_score == weapon_lightning.kill_count))
                    {
                        return false;
                    }
                    else if (weapon_lightning.kill_count >= this.secondary_count
                        || weapon_group_score >= this.secondary_count)
                    {
                        progress.achieved = true;
                        return true;
                    }
                }

                // if we aren't a projectile weapon, forget it
                return false;

            }



            // Plain count path. Example: target_count 10 with count 9 before this kill gives 10,
            // so achieved is set; below the threshold the true return still reports the change.
            progress.count++;
            if (progress.count >= this.target_count)
            {
                progress.achieved = true;
            }

            return true;
        }


        /// <summary>
        /// Counts every treasure whose name equals target, or every treasure when target is empty;
        /// prec is not read.
        /// </summary>
        public virtual bool UpdateProgress_CollectTreasure(AchievementProgressData progress,
            GamePlay.PlayerRecord prec,
            GameSpriteObject treasure)
        {

            if (string.IsNullOrEmpty(this.target) == false)
            {

                if (treasure.name.Equals(this.target) == false)
                    return false;
            }

            progress.count++;
            if (progress.count >= this.target_count)
            {
                progress.achieved = true;
            }

            return true;
        }

        /// <summary>
        /// Counts uses of exactly target_powerup; prec is not read.
        /// </summary>
        public virtual bool UpdateProgress_UseItem(AchievementProgressData progress,
            GamePlay.PlayerRecord prec,
            GamePlay.PowerUpType powerup_type)
        {
            if (powerup_type != this.target_powerup)
                return false;

            progress.count++;
            if (progress.count >= this.target_count)
            {
                progress.achieved = true;
            }

            return true;
        }

        /// <summary>
        /// Level rules are not counted: they compare the player's levels_cleared total, so
        /// progress.count stays unchanged and true is returned only on completion.
        /// </summary>
        public virtual bool UpdateProgress_EndLevel(AchievementProgressData progress,
            GamePlay.PlayerRecord prec)
        {
            // if this requires a certain play mode, check if we just finished one.
            if (this.type == AchievementType.ReachLevel_Specific_Mode)
            {
                if (this.play_mode != prec.play_mode)
                    return false;
            }

            // Example: target_count 5 is met once levels_cleared reaches 5, whether this level or
            // an earlier one pushed it there.
            if (prec.levels_cleared >= this.target_count)
            {
                progress.achieved = true;
                return true;
            }

            return false;

        }

        /// <summary>
        /// Counts every call without reading prec, so each death passed in adds exactly one.
        /// </summary>
        public virtual bool UpdateProgress_Death(AchievementProgressData progress,
            GamePlay.PlayerRecord prec)
        {
            progress.count++;
            if (progress.count >= this.target_count)
            {
                progress.achieved = true;
            }

            return true;
        }

        /// <summary>
        /// Same unconditional counting as deaths.
        /// </summary>
        public virtual bool UpdateProgress_CompleteRescue(AchievementProgressData progress,
            GamePlay.PlayerRecord prec)
        {
            progress.count++;
            if (progress.count >= this.target_count)
            {
                progress.achieved = true;
            }

            return true;
        }

        /// <summary>
        /// Same unconditional counting as deaths.
        /// </summary>
        public virtual bool UpdateProgress_CompleteQuest(AchievementProgressData progress,
            GamePlay.PlayerRecord prec)
        {
            progress.count++;
            if (progress.count >= this.target_count)
            {
                progress.achieved = true;
            }

            return true;
        }
    }

    /// <summary>
    /// Holds every loaded definition, routes each game event to the definitions that listen for it,
    /// and collects the ones completed.
    /// </summary>
    public class AchievementDefinitions
    {
        /// <summary>
        /// Filled by LoadKeyValuePairs with integer keys; the source from which definitions_by_name
        /// is built.
        /// </summary>
        public Dictionary<int, AchievementDefinition> definitions;
        /// <summary>
        /// Rebuilt from definitions on each load; dispatch walks only this map.
        /// </summary>
        public Dictionary<string, AchievementDefinition> definitions_by_name;

        public AchievementDefinitions()
        {
            this.definitions_by_name = new Dictionary<string, AchievementDefinition>();
            this.definitions = new Dictionary<int, AchievementDefinition>();

            this.completed = new List<AchievementDefinition>();
        }

        /// <summary>
        /// Clears both maps before loading so a reload drops old rules, then indexes by name.
        /// Returns true whatever the loader reported.
        /// </summary>
        public bool LoadDefinitions(string filename)
        {
            this.definitions.Clear();
            this.definitions_by_name.Clear();
            FileHelpers.LoadKeyValuePairs(filename, "=", this);

            // build by name dictionary
            foreach (KeyValuePair<int, AchievementDefinition> iter in this.definitions)
            {
                
                // The indexer, unlike Add, does not throw on a repeated name; the definition
                // enumerated last replaces the earlier one, which is then never tested.
                this.definitions_by_name[iter.Value.name] = iter.Value;
            }


            return true;
        }

        /// <summary>
        /// Definitions that became achieved during dispatch, appended in order; nothing in this
        /// class removes them.
        /// </summary>
        public List<AchievementDefinition> completed;

        /// <summary>
        /// Every dispatcher below follows this sequence: filter by update_event, fetch progress by
        /// name, skip if already achieved, test, report a change, then record completion.
        /// </summary>
        public void UpdateProgress_KillMonster(AchievementsProgress progress, GamePlay.PlayerRecord prec,
            MonsterObject monster, GameSpriteObject weapon)
        {
            foreach (KeyValuePair<string, AchievementDefinition> iter in this.definitions_by_name)
            {
                if (iter.Value.update_event != AchievementUpdateEvent.KillMonster)
                {
                    continue;
                }

                AchievementProgressData data = null;

                // RetrieveData creates a zeroed entry for an unseen name and returns true, so
                // progress exists for every rule that is tested.
                if (progress.RetrieveData(iter.Key, out data) == false)
                {
                    continue;
                }

                // Skipping achieved rules keeps each one from being added to completed more than
                // once for the same progress data.
                if (data.achieved == true)
                {
                    continue;
                }

                if (iter.Value.UpdateProgress_KillMonster(data, prec, monster, weapon) == true)
                {
                    // Called only when the test reports a change.
                    progress.UpdateOnlineData(iter.Value, data);
                }

                // Achieved entries were skipped above, so achieved here means this call just set
                // it.
                if (data.achieved == true)
                {
                    this.completed.Add(iter.Value);
                    progress.UploadOnlineData();
                }

            }
        }

        /// <summary>
        /// Same sequence for treasure pickups.
        /// </summary>
        public void UpdateProgress_CollectTreasure(AchievementsProgress progress, GamePlay.PlayerRecord prec,
            GameSpriteObject treasure)
        {
            foreach (KeyValuePair<string, AchievementDefinition> iter in this.definitions_by_name)
            {
                if (iter.Value.update_event != AchievementUpdateEvent.CollectTreasure)
                {
                    continue;
                }

                AchievementProgressData data = null;

                if (progress.RetrieveData(iter.Key, out data) == false)
                {
                    continue;
                }

                if (data.achieved == true)
                {
                    continue;
                }

                if (iter.Value.UpdateProgress_CollectTreasure(data, prec, treasure) == true)
                {
                    progress.UpdateOnlineData(iter.Value, data);
                }

                if (data.achieved == true)
                {
                    this.completed.Add(iter.Value);
                    progress.UploadOnlineData();
                }

            }
        }

        /// <summary>
        /// Same sequence for power-up uses.
        /// </summary>
        public void UpdateProgress_UseItem(AchievementsProgress progress, GamePlay.PlayerRecord prec,
            GamePlay.PowerUpType powerup_type)
        {
            foreach (KeyValuePair<string, AchievementDefinition> iter in this.definitions_by_name)
            {
                if (iter.Value.update_event != AchievementUpdateEvent.UseItem)
                {
                    continue;
                }

                AchievementProgressData data = null;

                if (progress.RetrieveData(iter.Key, out data) == false)
                {
                    continue;
                }

                if (data.achieved == true)
                {
                    continue;
                }

                if (iter.Value.UpdateProgress_UseItem(data, prec, powerup_type) == true)
                {
                    progress.UpdateOnlineData(iter.Value, data);
                }

                if (data.achieved == true)
                {
                    this.completed.Add(iter.Value);
                    progress.UploadOnlineData();
                }

            }
        }

        /// <summary>
        /// Same sequence for finished levels, except that AdventureMix and RescueRelish play return
        /// before any rule is tested.
        /// </summary>
        public void UpdateProgress_EndLevel(AchievementsProgress progress, GamePlay.PlayerRecord prec)
        {
            // these don't apply
            if (prec.play_mode == GamePlay.PlayMode.AdventureMix)
                return;
            if (prec.play_mode == GamePlay.PlayMode.RescueRelish)
                return;

            foreach (KeyValuePair<string, AchievementDefinition> iter in this.definitions_by_name)
            {
                if (iter.Value.update_event != AchievementUpdateEvent.EndLevel)
                {
                    continue;
                }

                AchievementProgressData data = null;

                if (progress.RetrieveData(iter.Key, out data) == false)
                {
                    continue;
                }

                if (data.achieved == true)
                {
                    continue;
                }

                if (iter.Value.UpdateProgress_EndLevel(data, prec) == true)
                {
                    progress.UpdateOnlineData(iter.Value, data);
                }

                if (data.achieved == true)
                {
                    this.completed.Add(iter.Value);
                    progress.UploadOnlineData();
                }

            }
        }

        /// <summary>
        /// Same sequence for deaths.
        /// </summary>
        public void UpdateProgress_Death(AchievementsProgress progress, GamePlay.PlayerRecord prec)
        {
            foreach (KeyValuePair<string, AchievementDefinition> iter in this.definitions_by_name)
            {
                if (iter.Value.update_event != AchievementUpdateEvent.Death)
                {
                    continue;
                }

                AchievementProgressData data = null;

                if (progress.RetrieveData(iter.Key, out data) == false)
                {
                    continue;
                }

                if (data.achieved == true)
                {
                    continue;
                }

                if (iter.Value.UpdateProgress_Death(data, prec) == true)
                {
                    progress.UpdateOnlineData(iter.Value, data);
                }

                if (data.achieved == true)
                {
                    this.completed.Add(iter.Value);
                    progress.UploadOnlineData();
                }

            }
        }

        /// <summary>
        /// Same sequence for completed quests.
        /// </summary>
        public void UpdateProgress_CompleteQuest(AchievementsProgress progress, GamePlay.PlayerRecord prec)
        {
            foreach (KeyValuePair<string, AchievementDefinition> iter in this.definitions_by_name)
            {
                if (iter.Value.update_event != AchievementUpdateEvent.CompleteQuest)
                {
                    continue;
                }

                AchievementProgressData data = null;

                if (progress.RetrieveData(iter.Key, out data) == false)
                {
                    continue;
                }

                if (data.achieved == true)
                {
                    continue;
                }

                if (iter.Value.UpdateProgress_CompleteQuest(data, prec) == true)
                {
                    progress.UpdateOnlineData(iter.Value, data);
                }

                if (data.achieved == true)
                {
                    this.completed.Add(iter.Value);
                    progress.UploadOnlineData();
                }

            }
        }

        /// <summary>
        /// Same sequence for completed rescues.
        /// </summary>
        public void UpdateProgress_CompleteRescue(AchievementsProgress progress, GamePlay.PlayerRecord prec)
        {
            foreach (KeyValuePair<string, AchievementDefinition> iter in this.definitions_by_name)
            {
                if (iter.Value.update_event != AchievementUpdateEvent.CompleteRescue)
                {
                    continue;
                }

                AchievementProgressData data = null;

                if (progress.RetrieveData(iter.Key, out data) == false)
                {
                    continue;
                }

                if (data.achieved == true)
                {
                    continue;
                }

                if (iter.Value.UpdateProgress_CompleteQuest(data, prec) == true)
                {
                    progress.UpdateOnlineData(iter.Value, data);
                }

                if (data.achieved == true)
                {
                    this.completed.Add(iter.Value);
                    progress.UploadOnlineData();
                }
            }
        }
    }
}
