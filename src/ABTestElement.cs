/*
 * Serializable settings for one A/B test: a name, a share that the Unity inspector limits to 0–1,
 * a group count and per-group details.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Il2CppDummyDll;

[Token(Token = "0x2000005")]
[Serializable]
public struct ABTestElement
{
	[Range(0f, 1f)]
	[Token(Token = "0x4000019")]
	[FieldOffset(Offset = "0x0")]
	public float Percent;

	[Token(Token = "0x400001A")]
	[FieldOffset(Offset = "0x4")]
	public string Name;

	[Token(Token = "0x400001B")]
	[FieldOffset(Offset = "0x8")]
	public int GroupCount;

	public List<ABTestGroupInfo> ABTestGroupInfoList;
}
