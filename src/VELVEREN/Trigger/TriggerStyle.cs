/*
 * Trigger styles stored as a byte: None, Once or Any.
 */
namespace VELVEREN.Trigger
{
    public enum TriggerStyle : byte
    {
        None,
        Once,
        Any
    }
}
