/*
 * Stage preparer fixed to the Resource style; Create returns null when the id or the path is null
 * or empty.
 */
using ADV.Resource;
namespace ADV.Stage
{
	public class ResourceStagePreparerer : StagePreparer
	{
		protected ResourceStagePreparerer (string id, string path)
			: base (id, StageStyle.Resource, path)
		{}

		public static ResourceStagePreparerer Create (string id, string path)
		{
			if (string.IsNullOrEmpty (id) || string.IsNullOrEmpty (path)) {
				return null;
			}
			return new ResourceStagePreparerer (id, path);
		}
	}
}
