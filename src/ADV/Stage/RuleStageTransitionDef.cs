/*
 * Holds the rule material, texture and alpha range, and writes shader parameters onto that shared
 * material, so every user of this definition sees the same values. Create returns null when the
 * base check fails, and logs an error and returns null for a null material or texture. It binds to
 * RuleStageTransition with the Same changeable style.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
public class RuleStageTransitionDef : StageTransitionDef
{
	private Material _material;
	private Texture2D _tex;
	private float _alphaRange;

	protected RuleStageTransitionDef(string name, float defaultTime, float alphaRange,
		Material material, Texture2D tex)
		: base(name, defaultTime, typeof(RuleStageTransition), ChangableStyle.Same)
	{
		_material = material;
		_tex = tex;
		_alphaRange = alphaRange;
	}

	#region プロパティ
	public Material material {
		get { return _material; }
	}

	public Texture2D texture {
		get { return _tex; }
	}

	public float alphaRange {
		get { return _alphaRange; }
	}
	#endregion

	public void SetRuleTexture(bool isSet)
	{
		_material.SetTexture("_RuleTex",
			isSet ? _tex : null);
	}

	public void SetProgress(float progress)
	{
		_material.SetFloat("_Progress", progress);
	}

	public void SetAlphaRange(float alphaRange)
	{
		// The shader receives the reciprocal: a range of 0.25 is sent as 4, and a zero or negative
		// range sends 0 instead of dividing.
		if (alphaRange <= 0f) {
			alphaRange = 0f;
		} else {
			alphaRange = 1f / alphaRange;
		}

		_material.SetFloat("_ReciprocalAlphaRange", alphaRange);
	}

	public static RuleStageTransitionDef Create(string name, float defaultTime, float alphaRange,
		Material material, Texture2D tex)
	{
		if (!CheckCreatingParameter(name, defaultTime)) {
			return null;
		}
		if(material == null) {
			Debug.LogError("materialがnull");
			return null;
		}
		if(tex == null) {
			Debug.LogError("texがnull");
			return null;
		}
		return new RuleStageTransitionDef(name, defaultTime, alphaRange, material, tex);
	}
}
}
