/*
 * Shows a stage through a serialized RawImage and can post-process it at render time. DidSetStage
 * clears the cached material. If a stage is present, it reparents the stage under the canvas,
 * zeroes its local position unless it is a SceneStage, and caches the post-effect material from
 * its stage extension. OnRenderImage blits only the image's texture, through that material or
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
[System.Serializable]
public class TextureStageController : StageController
{
	[SerializeField] private RawImage _image;

	private Material _postEffectMaterial;

	#region プロパティ
	public override RawImage image {
		get { return _image; }
	}
	public override bool isHidden {
		set {
			base.isHidden = value;
			_image.gameObject.SetActive(!value);
		}
	}
	#endregion

	protected override void DidSetStage()
	{
		_postEffectMaterial = null;
		var stg = stage;

		if (stg != null) {
			var tf = stg.transform;


			if (!(stg is SceneStage)) {
				tf.localPosition = Vector3.zero;
			}
			tf.transform.SetParent(canvas.transform, false);

			if (stg != null) {
				var stgExt = stg.stageExtension;
				if (stgExt != null) {
					_postEffectMaterial = stgExt.postEffectMaterial;
				}
			}
		}
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		if (src != image.texture) {
			return;
		}
		if (_postEffectMaterial == null) {
			// ポストエフェクトがない場合は、そのまま転送
			Graphics.Blit(src, dest);
		} else {
			Graphics.Blit(src, dest, _postEffectMaterial);
		}
	}
}
}
