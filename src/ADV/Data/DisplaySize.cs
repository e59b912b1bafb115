/*
 * Supported display resolutions, each named by width and height.
 */
namespace ADV.Data
{
    public enum DisplaySize
    {
        W1280H720,
        W1024H576,
        W960H540,
        W1280H960,
        W1024H768,
        W800H600
    }
}
