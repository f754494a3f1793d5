/*
 * Four script return codes: Wait, which is 0, Continue, NextInstruction and Exit.
 */
using aldeTor.Time;

namespace aldeTor.Scripting
{
    public enum eScriptReturnCode
    {
        Wait = 0,
        Continue,
        NextInstruction,
        Exit
    }
}
