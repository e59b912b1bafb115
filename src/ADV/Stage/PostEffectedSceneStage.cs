/*
 * Adds no members to SceneStage and only gives it a separate type.
 */
using ADV.Resource;
namespace ADV.Stage
{
	public class PostEffectedSceneStage : SceneStage
	{
	}
}
