/*
 * Single call that passes a ratio to add to a slider.
 */
namespace VELVEREN.UI
{
    public interface ISliderAddRatio
    {
        void SliderAddRatio(float ratio);
    }
}
