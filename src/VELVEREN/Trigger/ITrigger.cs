/*
 * Fired via HitTrigger and carries a settable TriggerStyle.
 */
namespace VELVEREN.Trigger
{
    public interface ITrigger
    {
        TriggerStyle triggerStyle { get; set; }
        void HitTrigger();
    }
}
