/*
 * Builds the bonus stage's object tree in code and wires each component into its controller by
 * field name through Set, so every name string must match a field on the component it is passed
 * with. The CG and scene sheets get one page of icon buttons each, sized by their controller's
 * page constant. The music sheet gets a scroll list, a volume slider, a looping audio source and a
 * prefab row seed. The three sheets are then handed to a SheetChanger, followed by the character
 * group buttons, the return and change buttons, and an overlay that is fully wired before being
 * hidden.
 */
using ADV;
using ADV.Controller;
using ADV.Stage;
using ADV.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using VELVEREN.UnityEngine.UI;

namespace MyGame
{
    public static partial class MyStart
    {
        /// <summary>
        /// The bonus stage: the sheet buttons and the CG, scene and music sheets, the picture-group buttons,
        /// the overlay that shows pictures and movies, and the return and change buttons.
        /// </summary>
        private static void BuildBonusStage(Settings settings)
        {
            // Every node of the stage is parented under this transform.
            var stage = MenuStage<BonusStage>(settings, "bonus");
            var t = stage.transform;

            // Only one page of icons is built; the count comes from the controller's own page
            // constant.
            var cg = Node("CGSheet", t).AddComponent<BonusCGController>();
            BuildIconSheet(cg, BonusCGController.PAGE_PICTURE_COUNT);
            var scene = Node("SceneSheet", t).AddComponent<BonusSceneController>();
            BuildIconSheet(scene, BonusSceneController.PAGE_SCENE_COUNT);
            // BuildMusicSheet returns its controller so the music sheet can join the two icon
            // sheets in the _sheets list below.
            var music = BuildMusicSheet(t);

            var sheets = Node("Sheets", t).AddComponent<SheetChanger>();
            MenuButton(sheets.transform, "CG", null, null);
            MenuButton(sheets.transform, "Scene", null, null);
            MenuButton(sheets.transform, "Music", null, null);
            // The sheet objects are listed in the same order as the CG, Scene and Music tab
            // buttons created just above.
            Set(sheets, "_sheets", new[] { cg.gameObject, scene.gameObject, music.gameObject });
            Set(stage, "_sheetChanger", sheets);

            var chara = Node("CharaButtons", t).AddComponent<BonusCharacterButtonsController>();
            var groupButtons = Node("Groups", chara.transform).AddComponent<ButtonToggleGroup>();
            MenuButton(groupButtons.transform, "Group1", null, null);
            MenuButton(groupButtons.transform, "Group2", null, null);
            Set(chara, "_buttons", groupButtons);
            // The Cover node is a child of the character buttons' object, beside the Groups
            // toggles.
            Set(chara, "_coverObj", Node("Cover", chara.transform));
            Set(stage, "_charaButtonsCtrl", chara);

            // Only the Return button passes a call name, PopScene; the other menu buttons pass
            // null.
            MenuButton(t, "Return", "PopScene", null);
            ChangeButtons(t, "System", "Title");

            // Image, VideoPlayer and EventTrigger are added by Node before the controller, so the
            // GetComponent calls below find them on the same object.
            var overlay = Node("Overlay", t, typeof(Image), typeof(VideoPlayer), typeof(EventTrigger)).AddComponent<BonusOverlayController>();
            Set(overlay, "_videoPlayer", overlay.GetComponent<VideoPlayer>());
            Set(overlay, "_image", Node("Image", overlay.transform, typeof(RawImage)).GetComponent<RawImage>());
            var click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            // A pointer click anywhere on the overlay calls the controller's Clicked.
            click.callback.AddPersistentListener(overlay, "Clicked");
            overlay.GetComponent<EventTrigger>().triggers.Add(click);
            // The overlay is deactivated only after all its wiring is done, so the stage opens
            // without it showing.
            overlay.gameObject.SetActive(false);
            Set(stage, "_overlayCtrl", overlay);
        }

        /// <summary>
        /// A sheet of icon buttons (one page), whose images the code sets, and its page buttons, of which the first is
        /// the seed of the others.
        /// </summary>
        private static void BuildIconSheet(MonoBehaviour sheet, int iconCount)
        {
            var icons = Node("Icons", sheet.transform);
            // The loop is 1-based, so the icons are named Icon1 through IconN; with a count of 3
            // it makes Icon1, Icon2 and Icon3.
            for (int i = 1; i <= iconCount; i++)
            {
                var icon = Node("Icon" + i, icons.transform, typeof(Image), typeof(Button));
                // Each button's target graphic is its own Image, so the button's state transitions
                // act on the icon picture.
                Set(icon.GetComponent<Button>(), "m_TargetGraphic", icon.GetComponent<Image>());
            }
            Set(sheet, "_iconButtonGroup", icons);
            var pages = Node("Pages", sheet.transform).AddComponent<ButtonToggleGroup>();
            // Only page button "1" is built here.
            MenuButton(pages.transform, "1", null, null);
            Set(sheet, "_pageButtons", pages);
        }

        private static BonusBGMController BuildMusicSheet(Transform parent)
        {
            var music = Node("MusicSheet", parent).AddComponent<BonusBGMController>();
            var scroll = Node("Scroll", music.transform).AddComponent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(600, 480);
            scroll.viewport = (RectTransform)Node("Viewport", scroll.transform).transform;
            // The content is parented under the viewport, so the viewport has to be assigned
            // first.
            scroll.content = (RectTransform)Node("Content", scroll.viewport).transform;
            Set(music, "_scrollRect", scroll);
            var volume = Node("Volume", music.transform).AddComponent<Slider>();
            // The slider runs from its default minimum of 0 up to 100.
            volume.maxValue = 100;
            volume.onValueChanged.AddPersistentListener(music, "VolumeSliderValueChanged");
            Set(music, "_volumeSlider", volume);
            var audio = Node("Audio", music.transform).AddComponent<AudioSource>();
            audio.loop = true;
            Set(music, "_audioSource", audio);

            // The row is built with no parent, outside the stage tree, and exists only to become
            // the Seeds/BonusBGMCell prefab. At 60 high against the 480-high scroll, eight rows
            // fit in view (480 / 60 = 8).
            var cell = Node("BonusBGMCell", null, typeof(Image)).AddComponent<BonusBGMCell>();
            ((RectTransform)cell.transform).sizeDelta = new Vector2(600, 60);
            var button = cell.gameObject.AddComponent<Button>();
            Set(button, "m_TargetGraphic", cell.GetComponent<Image>());
            button.onClick.AddPersistentListener(cell, "PushButton");
            Set(cell, "_iconImage", Node("Icon", cell.transform, typeof(Image)).GetComponent<Image>());
            Set(cell, "_text", Node("Title", cell.transform, typeof(ADV.View.Text)).GetComponent<ADV.View.Text>());
            // The field receives the prefab's component, not the scene object the prefab was made
            // from.
            Set(music, "_cellSeed", Prefab("Seeds/BonusBGMCell", cell.gameObject).GetComponent<BonusBGMCell>());
            return music;
        }
    }
}
