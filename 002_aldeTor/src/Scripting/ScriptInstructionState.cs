/*
 * Pairs a script instruction with an unsigned elapsed time and loop count; being a struct, it is
 * copied on assignment.
 */
using aldeTor.Mathematics;
using aldeTor.Time;

namespace aldeTor.Scripting
{
    public struct ScriptInstructionState
    {
        public ScriptInstruction instruction;
        public uint elapsed_time;
        public uint loops;
    }
}
