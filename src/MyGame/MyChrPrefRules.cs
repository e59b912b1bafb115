/*
 * Declares a ChrPrefRules subclass that adds no members or overrides.
 */
using ADV.Data;

namespace MyGame
{
	public class MyChrPrefRules : ChrPrefRules
	{
	}
}
