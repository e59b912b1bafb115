/*
 * Builds the save and load stages with one shared layout. A single SaveInfoView prefab is built
 * first and given to both stages as the seed for their slot list. Each stage then gets its change
 * buttons, a page selector with arrows and a page toggle, the slot list, the execute, copy and
 * delete buttons, and a return button. The slot view is a button that calls Pushed and holds a
 * thumbnail, title, caption and two toggles.
 */
using ADV;
using ADV.Stage;
using ADV.View;
using UnityEngine;
using UnityEngine.UI;

namespace MyGame
{
    public static partial class MyStart
    {
        private static void BuildSaveLoadStages(Settings settings)
        {
            // The prefab is made once, before either stage, so both slot lists point at the same
            // seed.
            var seed = Prefab("Seeds/SaveInfoView", BuildSaveInfoView()).GetComponent<SaveInfoView>();
            // SaveStage and LoadStage are both passed as LoadSaveStage, which lets one builder
            // serve both.
            BuildLoadSaveStage(MenuStage<SaveStage>(settings, "save"), seed);
            BuildLoadSaveStage(MenuStage<LoadStage>(settings, "load"), seed);
        }

        /// <summary>
        /// Change buttons, page selector, slot list, function buttons and a return button.
        /// </summary>
        private static void BuildLoadSaveStage(LoadSaveStage stage, SaveInfoView seed)
        {
            var t = stage.transform;
            // The stage keeps whatever ChangeButtons returns for these five names.
            Set(stage, "_externalStageChangeButtons", ChangeButtons(t, "Save", "Load", "System", "Title", "Exit"));

            // The page toggles are placed between the two arrows.
            var pages = Node("Pages", t, typeof(ToggleGroup)).AddComponent<SaveDataPageSelector>();
            // The toggle root is the selector's own transform, so page toggles are created among
            // the arrow buttons.
            Set(pages, "_toggleRoot", pages.transform);
            Set(pages, "_leftButton", MenuButton(pages.transform, "PrevPage", null, null));
            Set(pages, "_rightButton", MenuButton(pages.transform, "NextPage", null, null));
            // One toggle named Page is stored as the template for the page toggles.
            Set(pages, "_pageToggle", SaveLoadToggle(pages.transform, "Page"));
            Set(stage, "_pageSelector", pages);

            var list = Node("Slots", t).AddComponent<SaveInfoListView>();
            Set(list, "_seedSaveInfoView", seed);
            Set(stage, "_saveInfoListView", list);

            var functions = Node("Functions", t).AddComponent<SaveLoadFunctionButtons>();
            Set(functions, "_executeButton", MenuButton(functions.transform, "Execute", null, null));
            Set(functions, "_copyButton", MenuButton(functions.transform, "Copy", null, null));
            Set(functions, "_deleteButton", MenuButton(functions.transform, "Delete", null, null));
            Set(stage, "_functionButtons", functions);

            MenuButton(t, "Return", "PopScene", null);
        }

        private static GameObject BuildSaveInfoView()
        {
            // Built with no parent, this view serves only as the source for the Seeds/SaveInfoView
            // prefab.
            var view = Node("SaveInfoView", null, typeof(Image), typeof(Button)).AddComponent<MySaveInfoView>();
            view.GetComponent<Button>().onClick.AddPersistentListener(view, "Pushed");
            Set(view, "_thumbnail", Node("Thumbnail", view.transform, typeof(RawImage)).GetComponent<RawImage>());
            Set(view, "_title", Node("Title", view.transform, typeof(ADV.View.Text)).GetComponent<ADV.View.Text>());
            Set(view, "_message", Node("Caption", view.transform, typeof(ADV.View.Text)).GetComponent<ADV.View.Text>());
            var toggles = Node("Toggles", view.transform);
            // The Toggles node is stored as _toggleGroup and holds the Lock and Autoload toggles
            // below it.
            Set(view, "_toggleGroup", toggles);
            Set(view, "_lockToggle", SaveLoadToggle(toggles.transform, "Lock"));
            Set(view, "_autoloadToggle", SaveLoadToggle(toggles.transform, "Autoload"));
            return view.gameObject;
        }

        /// <summary>
        /// A toggle with its label (the page selector writes the page name into it).
        /// </summary>
        private static Toggle SaveLoadToggle(Transform parent, string name)
        {
            var go = Node(name, parent, typeof(Image), typeof(Toggle));
            // The label starts as the toggle's own name, so the Lock toggle reads "Lock". The type
            // is written in full because both ADV.View and UnityEngine.UI are imported and both
            // declare a Text.
            Node("Text", go.transform, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>().text = name;
            return go.GetComponent<Toggle>();
        }
    }
}
