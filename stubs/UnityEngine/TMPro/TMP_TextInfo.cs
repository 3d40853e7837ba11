// Stand-in for TextMesh Pro's TMP_TextInfo and TMP_CharacterInfo: per-character positions from a fixed-pitch layout of the text.
using UnityEngine;

namespace TMPro
{
	public struct TMP_CharacterInfo
	{
		public char character;
		public int index;
		public Vector3 topLeft;
	}

	public class TMP_TextInfo
	{
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
	}
}
