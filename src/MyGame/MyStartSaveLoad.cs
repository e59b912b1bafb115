using ADV;
using ADV.Stage;

namespace MyGame
{
    public static partial class MyStart
    {
        private static void BuildSaveLoadStages(Settings settings)
        {
            MenuStage<SaveStage>(settings, "save");
            MenuStage<LoadStage>(settings, "load");
        }
    }
}
