/*
 * Treats the Buttons under this GameObject as a radio group. Pushing one makes it
 * non-interactable, re-enables the others, records its index and calls pushed. Init runs once,
 * from Awake or SetupForProviding: it wires every button's onClick, then Reset counts the children
 * and enables all buttons. Once a provider is set, SetButtonCount grows the group by reactivating
 * hidden children and asking the provider for new buttons, or shrinks it by deactivating trailing
 * children.
 */
namespace VELVEREN.UnityEngine.UI {
	using global::UnityEngine;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using VELVEREN.System.Collections.Generic;
	using Btn=global::UnityEngine.UI.Button;
	
	/// <summary>
	/// ボタンたちが押されたらトグルするやつ
	/// 
	/// 使い方
	/// ・このクラスを継承したクラスをボタングループの親GameObjectにアタッチする
	/// 
	///  ・初期化を行うにはInit()を呼ぶ、またはAwakeを利用、
	///  　AwakeでのInitは以下状態で行われる
	/// 
	/// 　・ボタンの数　ボタングループの親GameObjectの子に含まれてるボタン
	/// 　・ボタンは全て有効化された状態
	/// 
	/// ・"pushed"を利用してボタンが押された場合の処理を行うこと
	/// 
	/// ・ボタンの数を増やすこと等ができる、SetupForProvidingを参照
	/// </summary>
	public class ButtonToggleGroup:MonoBehaviour, IEnumerable {
		public delegate Btn ButtonProvider(ButtonToggleGroup group, int index);
		public delegate void ButtonSetupper(ButtonToggleGroup group, int index, Btn button);
		public delegate void ButttonPushed(ButtonToggleGroup group, int index, Btn button);

		private int _buttonCount = 0;
		private bool _inited = false;
		private int _pushIndex = -1;
		private ButtonProvider _provider = null;

		public ButttonPushed pushed;
		
		// 初期化はAwakeにて行われる
		void Awake(){
			Init();
		}
		
		public bool Init(){
			// Repeat calls return false, so SetupForProviding may call this even after Awake has
			// run.
			if(_inited){
				return false;
			}
			
			_inited = true;
			
			SetupButtons();
			Reset();
			return true;
		}
		
		public void SetupButtons(){
			foreach (IndexValuePair<Btn> ivp in indexButtonEnumerable) {
				Btn btn = ivp.value;
				Btn.ButtonClickedEvent clickEvnt = btn.onClick;
				// RemoveAllListeners clears only listeners added from code, so running this again
				// after adding buttons does not stack duplicate handlers.
				clickEvnt.RemoveAllListeners();
				// Each closure captures its own pair from this iteration, so each button reports
				// its own index.
				clickEvnt.AddListener(()=>{ ButtonPushed(ivp.index); });
			}
		}
		
		/// <summary>
		/// ボタン数初期化、ボタンたち有効化する
		/// </summary>
		public void Reset(){
			// Counts every child, including any child without a Button.
			_buttonCount = transform.childCount;
			
			foreach (Btn btn in this) {
				btn.interactable = true;
				btn.gameObject.SetActive(true);
			}
			_pushIndex = -1;
		}
		
		/// <summary>
		/// ボタンを増やすのに使う
		/// </summary>
		/// <param name="provider">provider, ボタンを提供するメソッドを指定</param><param name="setupper">setupper.</param>
		public void SetupForProviding(ButtonProvider provider, ButtonSetupper setupper){
			if(provider == null){
				Debug.LogError("providerがnull");
				return;
			}
			Init();
			_provider = provider;

			if(setupper != null){
				foreach (IndexValuePair<Btn> ivp in indexButtonEnumerable) {
					Btn btn = ivp.value;
					setupper(this, ivp.index, btn);
				}
			}

		}
		
		public IEnumerator GetEnumerator(){
			Transform trs = this.transform;
			int count = trs.childCount;
			for(int i=0;i<count;++i){
				Btn btn = trs.GetChild(i).GetComponent<Btn>();
				if(btn != null){
					yield return btn;
				}
			}
		}

        public int buttonCount {
            get { return _buttonCount; }
        }

        /// <summary>
        /// 指定されたインデックの子ボタンを返す
        /// </summary>
        /// <param name="index">Index.</param>
        public Btn ButtonAtIndex(int index){
            // The bound is buttonCount, not the number of children, so deactivated trailing
            // buttons beyond the current count return null.
            if(index < 0 || index >= buttonCount){
                return null;
            }
            return this.transform.GetChild(index).GetComponent<Btn>();
        }

        /// <summary>
        /// 子ボタンとそのインデックスを列挙するものを返す、子ボタンは active に関係ない
        /// ボタングループの親GameObject->ボタンの子GameObject->子GameObjectに載せられたボタン
        /// という階層にも対応
        /// </summary>
        /// <value>The index button enumerable.</value>
        public IEnumerable<IndexValuePair<Btn>> indexButtonEnumerable {
            get {
                return this.transform.GetChildComponentIndexValueEnumerable<Btn>();
            }
        }
		
		/// <summary>
		/// 直近で押されたボタンのインデックスが得られる
		/// </summary>
		/// <value>The index of the pushed button.</value>
		public int pushedButtonIndex {
			get { return _pushIndex; }
		}
		
		/// <summary>
		/// 指定されたIndexのボタンを押したかの様に呼び出す
		/// </summary>
		public void PushButtonAtIndex(int index){
            Btn btn = ButtonAtIndex(index);
            if(btn == null){
                return;
            }
            // Invoking onClick runs the listener from SetupButtons, so this goes through
            // ButtonPushed and the pushed callback just like a real click.
            btn.onClick.Invoke();
		}

		/// <summary>
		/// ボタンが押されたら押されたボタン以外が使用可能(interactable=true)に設定する
		/// その後 "pushed"を呼び出す必要なら呼び出す
		/// </summary>
		/// <param name="index">Index.</param>
		protected virtual void ButtonPushed (int index){
			foreach(IndexValuePair<Btn> ivp in indexButtonEnumerable){
				// Only the pushed button becomes non-interactable.
				ivp.value.interactable = ivp.index != index;
			}
			_pushIndex = index;
			if(pushed != null){
				pushed(this, index, transform.GetChild(index).GetComponent<Btn>());
			}
		}
		
		/// <summary>
		/// ボタンの数を設定する
		/// </summary>
		public void SetButtonCount(int buttonCount){
			// Counts outside 1..100, an unchanged count or a missing provider are ignored.
			if(buttonCount <= 0 || buttonCount > 100 || buttonCount == _buttonCount || _provider == null){
				return;
			}
			
			Transform trs = transform;
			int childCount = trs.childCount;
			if(_buttonCount < buttonCount){
				// Children hidden by an earlier shrink are reactivated first, without calling the
				// provider.
				for(int i=_buttonCount;i<childCount && i<buttonCount;++i){
					trs.GetChild(i).gameObject.SetActive(true);
				}
				if(childCount < buttonCount){
					for(int i=childCount;i<buttonCount;++i){
						Btn btn = _provider(this, i);
						if(btn == null){
							// A null from the provider stops growth at that point. With 3 children
							// and a target of 5, a null at index 4 leaves the count at 4.
							buttonCount = i;
							break;
						}
						// Passing false keeps the button's local layout rather than its world
						// position.
						btn.gameObject.transform.SetParent(trs, false);
					}
					// New buttons get listeners here, but the setupper passed to SetupForProviding
					// is not applied to them.
					SetupButtons();
				}
			} else {
				for(int i=buttonCount;i<_buttonCount;++i){
					// Shrinking only deactivates children, so the objects are reused on the next
					// grow.
					trs.GetChild(i).gameObject.SetActive(false);
				}
			}
			
			_buttonCount = buttonCount;
		}
	}
}
