// Stand-in for the outside HSV colour picker (its helpers HSVUtil, HsvColor and ColorValues are in src/).
// It only keeps the colour that ADV.Controller.ColorPickerController sets and reads; nothing is drawn.
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
	public Color CurrentColor { get; set; }
}
