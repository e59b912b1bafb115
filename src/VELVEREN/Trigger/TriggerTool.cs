namespace VELVEREN.Trigger {
	public static class TriggerTool {
		/// <summary>
		/// 接触タイプトリガーを満たすか導く
		/// </summary>
		/// <returns>true; 接触済み, false; 未接触</returns>
		/// <param name="trigger">Trigger.</param>
		/// <param name="styleChangable">Style changable.</param>
		public static bool CheckHitTrigger(ITrigger trigger, bool styleChangable=true){
			bool hit = false;
			if(trigger != null){
				// Once reports a hit a single time, because it then downgrades the style to None
				// when styleChangable is set.
				switch(trigger.triggerStyle){
				case TriggerStyle.None:
					break;
				case TriggerStyle.Once:
					hit = true;
					if(styleChangable){
						trigger.triggerStyle = TriggerStyle.None;
					}
					break;
				case TriggerStyle.Any:
					hit = true;
					break;
				}
			}
			return hit;
		}
		
		/// <summary>
		/// 触れてさえいれば、Triggerを実行する
		/// </summary>
		/// <returns><c>true</c>, if if needed was hit triggered, <c>false</c> otherwise.</returns>
		/// <param name="trigger">Trigger.</param>
		public static bool HitTriggerIfNeeded(this ITrigger trigger){
			// A null trigger gives false, so HitTrigger is never called on null.
			bool hit = CheckHitTrigger(trigger);
			if(hit){
				trigger.HitTrigger();
			}
			return hit;
		}
	}
}
