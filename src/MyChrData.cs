/*
 * Declares a serializable ChrData subclass that adds no members.
 */
using ADV.Data;
using System;

[Serializable]
public class MyChrData : ChrData
{
}
