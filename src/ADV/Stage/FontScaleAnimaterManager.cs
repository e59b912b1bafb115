namespace ADV.Stage {
/// <summary>
/// テキストの表示サイズを変更するAnimaterの管理クラス
/// </summary>
public class FontScaleAnimaterManager : StageAnimaterManager {

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="id">Animater生成のキー</param>
	public FontScaleAnimaterManager(string id):base(id){}

	/// <summary>
	/// 動作部を生成する
	/// </summary>
	/// <returns>動作部</returns>
	public override Anim.Animater CreateAnimater()
	{
		return new FontScaleAnimater(id);
	}

	/// <summary>
	/// アニメーション設定のデフォルト値を生成する
	/// </summary>
	/// <returns>アニメーション設定のデフォルト値</returns>
	protected override Anim.AnimationParams _CreateDefaultAnimationParams()
	{
		// Default parameters used when the script gives none.
		return new Anim.BasicAnimationParams(1.0f, 0.5f, 0.7f);
	}

	/// <summary>
	/// アニメーションパラメタを解釈して設定を生成する
	/// </summary>
	/// <param name="prmText">アニメーションパラメタ文字列</param>
	/// <returns>アニメーション設定</returns>
	public override Anim.AnimationParams CreateAnimationParams(string prmText)
	{
		// Parsed by the shared basic format, the same one the cinema scope manager uses.
		return CreateBasicAnimationParams(prmText);
	}
}}
