// Stand-in for TMPro (TextMesh Pro): font and sprite assets as plain data, and the hash TextMesh Pro keys names by.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public abstract class TMP_Asset : ScriptableObject
	{
		public int hashCode;
		public Material material;
	}

	public class TMP_FontAsset : TMP_Asset {}

	public class TMP_SpriteAsset : TMP_Asset
	{
		public Texture spriteSheet;
		public List<TMP_Sprite> spriteInfoList;
	}

	public class TMP_Sprite
	{
		public int id;
		public string name;
		public int hashCode;
		public float x;
		public float y;
		public float width;
		public float height;
		public Vector2 pivot;
		public float xOffset;
		public float yOffset;
		public float xAdvance;
		public float scale;
		public Sprite sprite;
	}

	public static class TMP_TextUtilities
	{
		// A case-sensitive djb2 (xor) hash of the characters.
		public static int GetSimpleHashCode(string s)
		{
			int hashCode = 0;
			for (int i = 0; i < s.Length; i++)
				hashCode = ((hashCode << 5) + hashCode) ^ s[i];
			return hashCode;
		}
	}

	public static class ShaderUtilities
	{
		public static readonly int ID_MainTex = Shader.PropertyToID("_MainTex");
	}
}
