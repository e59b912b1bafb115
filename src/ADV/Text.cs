/*
 * Reveals a UI text character by character by rewriting its generated mesh. StartAnimation records
 * the text length and sets the animating flag. Each Update then advances the elapsed time and
 * marks the vertices dirty, so ModifyMesh hides characters not yet reached and fades or scales
 * those still appearing. Once every character is shown, ModifyMesh sets a finished flag, which the
 * next Update turns into a call to finishAnimationHandler. Changing the text, speed, appear time
 * or style stops a running animation, so StartAnimation must follow such changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



using UnityEngine.UI;



namespace ADV
{
	namespace View
	{
		[Serializable]
		public class Text : UnityEngine.UI.Text, IMeshModifier
		{
			#region ¥A©w

			/// <summary>
			/// Update does nothing while both bits are clear, so an idle text costs no mesh
			/// rebuilds.
			/// </summary>
			[Flags]
			private enum CallingMask : byte
			{
				Animating				= 1 << 0
				, AnimationFinished		= 1 << 1
			}




			public delegate void FinishAnimationHandler(Text text);

			public enum Style : byte
			{
				Simple = 0
				, FadeIn
				, Scale
			}

			#endregion




			/// <summary>
			/// Speed in characters per second; the setter ignores zero or negative values.
			/// </summary>
			[SerializeField]
			private float _appearsCharCountInSecond = 5F;
			[SerializeField]
			private float _characterAppearTime	= 0.2F;
			private List<UIVertex> _vertexList;
			/// <summary>
			/// Number of characters that are in transition at the same moment, equal to speed times
			/// appear time, for example 5 × 0.2 = 1.
			/// </summary>
			private float _animatingCharCount	= 0F;
			private float _passTime				= 0F;
			private int _textLength				= 0;
			[SerializeField]
			private Style _style				= Style.Simple;
			private bool _paused				= false;
			private CallingMask _callingMask;
			public FinishAnimationHandler finishAnimationHandler;




			public bool isPaused
			{
				get { return _paused; }
				set
				{
					if(value == _paused)
						return;
					_paused = value;
				}
			}

			private bool GetCallingMask(CallingMask mask)
			{ return (_callingMask & mask) != 0; }

			private void SetCallingMask(CallingMask mask, bool value)
			{
				if(value)
					_callingMask |= mask;
				else
					_callingMask &= ~mask;
			}

			public bool isAnimating
			{
				get { return GetCallingMask(CallingMask.Animating); }
				private set { SetCallingMask(CallingMask.Animating, value); }
			}

			private bool animationFinished
			{
				get { return GetCallingMask(CallingMask.AnimationFinished); }
				set { SetCallingMask(CallingMask.AnimationFinished, value); }
			}

			/// <summary>
			/// Assigning text stops the animation, so the new string shows at once unless
			/// StartAnimation is called afterwards.
			/// </summary>
			public override string text
			{
				get { return base.text; }
				set
				{
					base.text = value;
					isAnimating = false;
				}
			}

			public float appearsCharCountInSecond
			{
				get { return _appearsCharCountInSecond; }
				set
				{
					if(value <= 0F || value == _appearsCharCountInSecond)
						return;
					_appearsCharCountInSecond = value;
					isAnimating	= false;
				}
			}

			public float characterAppearTime
			{
				get { return _characterAppearTime; }
				set
				{
					if(value < 0F ||  value == _characterAppearTime)
						return;
					_characterAppearTime = value;
					isAnimating	= false;
				}
			}

			public Style style
			{
				get { return _style; }
				set
				{
					if(value == _style)
						return;
					_style = value;
					isAnimating	= false;
				}
			}




			public void StartAnimation()
			{
				_textLength			= text != null ? text.Length : 0;
				if(_textLength == 0)
					return;
				_animatingCharCount	= _appearsCharCountInSecond * _characterAppearTime;
				// Sentinel value: the first Update resets it to zero without adding deltaTime, so
				// the first animated frame shows no characters.
				_passTime			= -1F;
				isAnimating			= true;
			}

			/// <summary>
			/// 3600 seconds of elapsed time pushes the revealed count past any realistic text
			/// length, so the next mesh pass ends the animation and raises the finished callback.
			/// </summary>
			public void FinishAnimation()
			{
				if(isAnimating)
					_passTime = 3600F;  // 1時間
			}

			/// <summary>
			/// Unlike FinishAnimation, this clears both flags, so the finished handler is not
			/// called.
			/// </summary>
			public bool AbortAnimation()
			{
				if(!isAnimating)
					return false;

				_passTime = -1F;
				_callingMask = 0;
				return true;
			}

			public void Update()
			{
				if(_callingMask == 0)
					return;

				if(isAnimating)
				{
					if(_passTime < 0F)
						_passTime = 0F;
					else if(!_paused)
						_passTime += Time.deltaTime;
					this.SetVerticesDirty();
				}

				// The handler is called from Update rather than from the mesh pass, after the mesh
				// work for that frame is done.
				if(animationFinished)
				{
					animationFinished = false;
					if(finishAnimationHandler != null)
						finishAnimationHandler(this);
				}
			}




			public void ModifyMesh(Mesh mesh)	{}

			public void ModifyMesh(VertexHelper verts)
			{
				if(!isAnimating)
					return;

				if(_textLength == 0 || !IsActive())
				{
					isAnimating = false;
					return;
				}

				// Reuses the vertex list from the last unpaused pass, which freezes the partially
				// revealed text in place.
				if(_paused)
				{
					verts.Clear();
					verts.AddUIVertexTriangleStream(_vertexList);
					return;
				}


				// ŒŸ³
				float animatingCharCount = _passTime * _appearsCharCountInSecond;
				if(animatingCharCount <= 0F)
					animatingCharCount = 0F;

				// Characters below prevIndex are fully shown. Example at 5 chars/s with a 0.2 s
				// appear time and 0.9 s elapsed: animatingCharCount is 4.5 and the window is 1, so
				// prevIndex is floor(3.5) = 3 and charCount is ceil(4.5) = 5.
				int prevIndex = Mathf.FloorToInt(animatingCharCount - _animatingCharCount);
				if(prevIndex >= _textLength)
				{
					isAnimating			= false;
					animationFinished	= true;
					return;
				}
				else if(prevIndex < 0)
					prevIndex = 0;


				if(ReferenceEquals(_vertexList, null))
					_vertexList = new List<UIVertex>();



				verts.GetUIVertexStream(_vertexList);

				// The stream holds six vertices (two triangles) per rendered glyph, so this counts
				// glyph quads, which can differ from the string length.
				int textLength = _vertexList.Count / 6;
				if(prevIndex >= textLength)
				{
					isAnimating			= false;
					animationFinished	= true;
					return;
				}


				int vertexIndex;
				int charCount = Mathf.CeilToInt(animatingCharCount);
				if(charCount >= textLength)
					charCount = textLength;
				else
				{
					// »Ý‚¾‚¯‚Ç‘«‚è‚È‚¢•¶Žš‚ð”ñ•\Ž¦
					Color32 empty = new Color32(0, 0, 0, 0);
					int textCount = _vertexList.Count;
					for(vertexIndex = charCount * 6; vertexIndex < textCount; vertexIndex++)
					{
						UIVertex vert = _vertexList[vertexIndex];
						vert.color = empty;
						_vertexList[vertexIndex] = vert;
					}
				}


				// 表示演算
				if(_style != Style.Simple && _animatingCharCount != 0F)
				{
					vertexIndex = prevIndex * 6;
					for(; prevIndex < charCount; prevIndex++, vertexIndex += 6)
					{
						// Continuing the example, character 3 gets ratio 1.5 and is left
						// untouched, while character 4 gets 0.5 and is drawn at half alpha or half
						// size. Characters from 5 onward were already made transparent.
						float ratio = (animatingCharCount - prevIndex) / _animatingCharCount;
						if(ratio < 1F)
						{
							switch(_style)
							{
							case Style.FadeIn:
								SetFadeinCharEffect(ref _vertexList, vertexIndex, ratio);
								break;

							case Style.Scale:
								SetScaleCharEffect(ref _vertexList, vertexIndex, ratio);
								break;
							}
						}
					}
				}

				verts.Clear();
				verts.AddUIVertexTriangleStream(_vertexList);
			}


			private void SetFadeinCharEffect(ref List<UIVertex> vList, int vertexIndex, float ratio)
			{
				for(int end = vertexIndex + 6; vertexIndex < end; vertexIndex++)
				{
					UIVertex vert = _vertexList[vertexIndex];
					Color32 color = vert.color;
					color.a = (byte)Mathf.Clamp(ratio * 255F, 0F, 255F);

					vert.color = color;
					_vertexList[vertexIndex] = vert;
				}
			}


			/// <summary>
			/// Treats vertices 0 and 2 as opposite corners of the glyph quad. It shrinks the quad
			/// about its center by ratio, then writes the corners back: 0 and 5 bottom-left, 1
			/// bottom-right, 2 and 3 top-right, 4 top-left.
			/// </summary>
			private void SetScaleCharEffect(ref List<UIVertex> vList, int vertexIndex, float ratio)
			{
				Vector3 center	= _vertexList[vertexIndex].position;
				Vector3 offset	= _vertexList[vertexIndex + 2].position;
				offset.x		= (offset.x - center.x) / 2F;
				offset.y		= (offset.y - center.y) / 2F;

				center.x += offset.x;
				center.y += offset.y;
				offset.x *= ratio;
				offset.y *= ratio;

				float left = center.x - offset.x;
				float bottom = center.y - offset.y;
				float right = center.x + offset.x;
				float top = center.y + offset.y;


				center.x = left;
				center.y = bottom;
				UIVertex vert = _vertexList[vertexIndex];
				vert.position = center;
				_vertexList[vertexIndex] = vert;

				vert = _vertexList[vertexIndex + 5];
				vert.position = center;
				_vertexList[vertexIndex + 5] = vert;

				center.x = right;
				vert = _vertexList[vertexIndex + 1];
				vert.position = center;
				_vertexList[vertexIndex + 1] = vert;

				center.y = top;
				vert = _vertexList[vertexIndex + 2];
				vert.position = center;
				_vertexList[vertexIndex + 2] = vert;

				vert = _vertexList[vertexIndex + 3];
				vert.position = center;
				_vertexList[vertexIndex + 3] = vert;

				center.x = left;
				vert = _vertexList[vertexIndex + 4];
				vert.position = center;
				_vertexList[vertexIndex + 4] = vert;
			}
		}
	}
}
