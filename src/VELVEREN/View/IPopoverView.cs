/*
 * Popover view with settable alpha and scale.
 */
namespace VELVEREN.View
{
    public interface IPopoverView
    {
        float alpha { get; set; }
        float scale { get; set; }
    }
}
