/*
 * Adjusts a Unity UI Slider in steps clamped to its range. SliderExtension finds the Slider on its
 * own GameObject in Awake. It offers absolute steps through Add and range-relative steps through
 * SliderAddRatio. SliderTool.AddRatio performs the range-relative step for any Slider.
 */
namespace VELVEREN.UI {
	using global::UnityEngine;
	using global::System.Collections;
	
	/// <summary>
	/// スライダ拡張
	/// </summary>
	[DisallowMultipleComponent]
	public class SliderExtension : MonoBehaviour, ISliderAddRatio {
		private global::UnityEngine.UI.Slider _slider;
		public global::UnityEngine.UI.Slider slider {
			get { return _slider; }
		}

		void Awake(){
			_slider = this.GetComponent<global::UnityEngine.UI.Slider>();
			if(_slider == null){
				Debug.LogErrorFormat("GameObject({0})にはスライダがないのでSliderExtensionは機能しない", this.gameObject.name);
			}
		}

		public void Add(float value){
			if(_slider == null || value == 0f){
				return;
			}
			float oldValue = _slider.value;
			float newValue = oldValue + value;
			float t;
			// Only the bound in the direction of travel is checked. With range 0..1 and value 0.9,
			// Add(0.3) gives 1.
			if(value < 0f){
				t = _slider.minValue;
				if(newValue < t){
					newValue = t;
				}
			} else {
				t = _slider.maxValue;
				if(newValue > t){
					newValue = t;
				}
			}

			// An unchanged value is not reassigned.
			if(newValue == oldValue){
				return;
			}
			_slider.value = newValue;
		}

		/// <summary>
		/// スライドを操作できるオブジェクトを割当する場合のインターフェースメソッド
		/// </summary>
		/// <param name="ratio">Ratio.</param>
		public void SliderAddRatio(float ratio){
			// A null _slider reaches AddRatio's null check and does nothing.
			_slider.AddRatio(ratio);
		}
	}

	/// <summary>
	/// SliderExtension.AddRatio as an extension method; extension methods need a static class.
	/// </summary>
	public static class SliderTool {
		/// <summary>
		/// スライダにratioを足す、ただし結果値はスライダのrangeが反映される
		/// "ratio" は -1 から +1 の範囲
		/// </summary>
		/// <param name="ratio">-1 から +1 の間で指定、これはスライダのminとmaxの差の比率となる</param>
		public static void AddRatio(this global::UnityEngine.UI.Slider slider, float ratio){
			if(slider == null || float.IsNaN(ratio) || float.IsInfinity(ratio)){
				return;
			}
			float oldValue = slider.value;
			// With range 0..10 and value 4, ratio 0.25 gives 6.5. Ratio 2 is clamped to 1, which
			// gives 14, and that is then clamped to 10.
			float newValue = Mathf.Clamp(oldValue + (slider.maxValue - slider.minValue)
				* Mathf.Clamp(ratio, -1, 1), slider.minValue, slider.maxValue);
			if(newValue != oldValue){
				slider.value = newValue;
			}
		}
	}
}
