// Stand-in for the outside HSV colour picker (its helpers HSVUtil, HsvColor and ColorValues are in src/).
// It only keeps the colour that ADV.Controller.ColorPickerController sets and reads, and ColorSlider stands in for the
// picker's channel sliders, through which a person picks the colour; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

public class ColorPicker : MonoBehaviour
{
	public Color CurrentColor { get; set; }
}

/// <summary>
/// Stand-in for the picker's ColorSlider: the Slider on its object shows one channel of the picker's colour
/// (0 red, 1 green, 2 blue, 3 alpha) and moving it sets that channel.
/// </summary>
public class ColorSlider : MonoBehaviour
{
	public ColorPicker hsvpicker;
	public int channel;

	Slider _slider;

	void Awake()
	{
		_slider = GetComponent<Slider>();
		_slider.onValueChanged.AddListener(value => {
			var color = hsvpicker.CurrentColor;
			switch (channel) {
			case 0: color.r = value; break;
			case 1: color.g = value; break;
			case 2: color.b = value; break;
			default: color.a = value; break;
			}
			hsvpicker.CurrentColor = color;
		});
	}

	void Update()
	{
		var color = hsvpicker.CurrentColor;
		_slider.value = channel == 0 ? color.r : channel == 1 ? color.g : channel == 2 ? color.b : color.a;
	}
}
