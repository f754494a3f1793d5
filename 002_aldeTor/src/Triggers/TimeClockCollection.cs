/*
 * Declares the trigger event callback, taking the trigger, the event and its arguments.
 */
namespace aldeTor.Triggers
{
    public delegate void TriggerEventDelegate(Trigger trigger, TriggerEvent trigger_event, TriggerEventArgs args);
}
