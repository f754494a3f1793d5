/*
 * Binds a trigger name to a script instruction; the disabled flag defaults to false.
 */
using System;

namespace aldeTor.Scripting
{
    public struct ScriptTriggerEvent
    {
        public bool disabled;
        public String trigger_name;
        public ScriptInstruction instruction;
    }
}
