/*
 * Makes the shared alert dialog respond to the keyboard and mouse. Update polls input every frame:
 * Escape or a right-click cancels, and Return or keypad Enter submits. Input is accepted only
 * after the opening animation finishes and until the closing one starts. When the system-effect
 * preference is off, the open and close times drop to 0.001 seconds.
 */
using UnityEngine;


using UnityEngine.UI;



namespace ADV
{
	namespace Controller
	{
		public class ADVAlertController : VELVEREN.Controller.AlertController
		{
			private bool _controllable;




			#region shadow 関数

			override protected float openTime
			{
				get
				{
					if(!Settings.settings.gamePreferencesReflectData.isDisplaySystemEffect)
						return 0.001F;
					return base.openTime;
				}
			}

			override protected float closeTime
			{
				get
				{
					if(!Settings.settings.gamePreferencesReflectData.isDisplaySystemEffect)
						return 0.001F;
					return base.closeTime;
				}
			}

			#endregion




			#region ‘¤•û«ŠÖ”

			private void Update()
			{
				Control();
			}

			private void Control()
			{
				if(!_controllable)
					return;

				if(Input.GetKeyUp(KeyCode.Escape))
				{
					Cancel();
					return;
				}
				if(Input.GetMouseButtonUp(1))
				{	// 右クリック
					Cancel();
					return;
				}


				if(Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
				{
					Submit();
					return;
				}
			}

			private void Cancel()
			{
				int buttonIndex;
				// Without cancel text, the second button serves as cancel, so an alert with one
				// button ignores cancel input. With cancel text, button 0 is pushed.
				if(ReferenceEquals(cancelButtonText, null))
				{
					if(buttonCount <= 1)
						return;
					buttonIndex = 1;
				}
				else
					buttonIndex = 0;

				PushButton(buttonIndex);
			}

			private void Submit()
			{
				int count = buttonCount;
				if(count > 0)
					PushButton(count);
			}

			#endregion




			#region shadow 関数

			/// <summary>
			/// Input is cut off as soon as closing begins, so a key press during the close
			/// animation cannot push a button twice.
			/// </summary>
			override protected void AnimationWillStart(bool isClose)
			{
				base.AnimationWillStart(isClose);
				if(isClose)
					_controllable = false;
			}

			override protected void AnimationDidFinish(bool isClose)
			{
				base.AnimationDidFinish(isClose);
				if(!isClose)
					_controllable = true;
			}

			#endregion
		}
	}
}
