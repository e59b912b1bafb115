using ADV;
using ADV.Stage;

namespace MyGame
{
    public static partial class MyStart
    {
        private static void BuildBonusStage(Settings settings)
        {
            MenuStage<BonusStage>(settings, "bonus");
        }
    }
}
