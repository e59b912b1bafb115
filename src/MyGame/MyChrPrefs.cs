/*
 * Typed ChrPrefs whose Backup returns a MyChrPrefs copy built through the protected copy
 * constructor.
 */
using ADV.Data;

namespace MyGame
{
	public class MyChrPrefs : ChrPrefs
	{
		public MyChrPrefs(MyChrPrefRules rules, string id)
			: base(rules, id)
		{
		}

		protected MyChrPrefs(ChrPrefs dst)
			: base(dst)
		{
		}

		public override ChrPrefs Backup()
		{
			return new MyChrPrefs(this);
		}
	}
}
