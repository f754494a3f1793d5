/*
 * Declares enumerations for quest kinds, quest update outcomes and practice sizes.
 */
#region Using Statements
using System;
#endregion

namespace GamePlay
{
    public enum QuestType
    {
        CollectTreasures = 0,
        KillMonsters,
        CollectMonsterHides,
    }

    public enum QuestUpdateReturnCode
    {
        NoChange = 0,
        Progress,
        Completed
    }

    /// <summary>
    /// Values run from Tiny = 0 up to Enormous = 5 in ascending size.
    /// </summary>
    public enum PracticeSizes
    {
        Tiny = 0,
        Small,
        Medium,
        Large,
        Giant,
        Enormous,
    }
}
