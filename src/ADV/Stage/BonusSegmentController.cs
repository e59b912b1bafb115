/*
 * Bonus stage segment logic, initialized with the stage, then told of overlay clicks.
 */
namespace ADV.Stage
{
    public interface BonusSegmentController
    {
        void Init(BonusStage stage);
        void OverlayClicked(bool right);
    }
}
