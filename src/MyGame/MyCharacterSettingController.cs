/*
 * Declares a serializable CharacterSettingController subclass that adds no members.
 */
using ADV.Controller;
using System;

namespace MyGame
{
	[Serializable]
	public class MyCharacterSettingController : CharacterSettingController
	{
	}
}
