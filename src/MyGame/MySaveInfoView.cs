/*
 * Declares a serializable SaveInfoView subclass that adds no members.
 */
using ADV.View;
using System;

namespace MyGame
{
	[Serializable]
	public class MySaveInfoView : SaveInfoView
	{
	}
}
