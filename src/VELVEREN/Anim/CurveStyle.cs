/*
 * Easing curve kinds stored in a byte, with Nil at zero.
 */
namespace VELVEREN.Anim
{
    public enum CurveStyle : byte
    {
        Nil = 0x00,
        Linear,
        EaseIn,
        EaseOut,
        EaseInEaseOut,
        Popup
    }
}
