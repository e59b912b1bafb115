using ADV;
using ADV.Stage;

namespace MyGame
{
    public static partial class MyStart
    {
        private static void BuildSystemStage(Settings settings)
        {
            MenuStage<SystemStage>(settings, "system");
        }
    }
}
