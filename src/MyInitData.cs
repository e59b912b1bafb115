/*
 * Makes the init data create MyChrData objects for its character data.
 */
using ADV.Data;

internal class MyInitData : InitData
{
	protected override ChrData CreateChrData()
	{
		return new MyChrData();
	}
}
