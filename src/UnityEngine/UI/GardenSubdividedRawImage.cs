/*
 * UI graphic that draws a texture like RawImage, but splits its rectangle into a subdivideX by
 * subdivideY grid of quads. Each quad covers the matching slice of uvRect. The property setters
 * mark vertices or material dirty, so the UI rebuilds the mesh through OnPopulateMesh, which
 * passes each grid cell to AddQuad.
 */
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
	public class GardenSubdividedRawImage : MaskableGraphic
	{
		protected GardenSubdividedRawImage()
		{
			// Makes the graphic build its mesh through the VertexHelper overload of
			// OnPopulateMesh.
			useLegacyMeshGeneration = false;
		}

		/// <summary>
		/// Data saved under the field name m_Tex still loads into this field.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("m_Tex")]
		private Texture m_Texture;

		[SerializeField]
		private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		// Garden: Added subdivisions
		[SerializeField]
		private int subdivideX = 1;
		/// <summary>
		/// Both counts are loop bounds in OnPopulateMesh, so a count of zero or less leaves the
		/// mesh empty.
		/// </summary>
		[SerializeField]
		private int subdivideY = 1;

		public override Texture mainTexture
		{
			get
			{
				// With no texture set, falls back to the material's texture and then to the
				// built-in white texture.
				if (m_Texture == null)
				{
					if (material != null && material.mainTexture != null)
					{
						return material.mainTexture;
					}
					return s_WhiteTexture;
				}

				return m_Texture;
			}
		}

		public Texture texture
		{
			get
			{
				return m_Texture;
			}
			set
			{
				// Assigning the same texture again skips the mesh and material rebuild.
				if (m_Texture == value)
					return;

				m_Texture = value;
				SetVerticesDirty();
				SetMaterialDirty();
			}
		}

		public Rect uvRect
		{
			get
			{
				return m_UVRect;
			}
			set
			{
				if (m_UVRect == value)
					return;
				m_UVRect = value;
				SetVerticesDirty();
			}
		}

		/// <summary>
		/// Adjust the scale of the Graphic to make it pixel-perfect.
		/// </summary>
		public override void SetNativeSize()
		{
			Texture tex = mainTexture;
			if (tex != null)
			{
				// Native size is the texture size scaled by the uv rect; a 512x256 texture with a
				// uvRect width of 0.5 gives 256x256. Anchors are collapsed so sizeDelta becomes
				// the actual size.
				int w = Mathf.RoundToInt(tex.width * uvRect.width);
				int h = Mathf.RoundToInt(tex.height * uvRect.height);
				rectTransform.anchorMax = rectTransform.anchorMin;
				rectTransform.sizeDelta = new Vector2(w, h);
			}
		}

		/// <summary>
		/// Update the UI renderer mesh.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			var pixelAdjustedRect = GetPixelAdjustedRect();
			var vMin = new Vector2(pixelAdjustedRect.x, pixelAdjustedRect.y);
			var vMax = new Vector2(pixelAdjustedRect.x + pixelAdjustedRect.width, pixelAdjustedRect.y + pixelAdjustedRect.height);

			var texture = mainTexture;
			vh.Clear();

			if (texture != null)
			{
				// Garden: basically accounting for subdivisions instead
				Vector2 subsizePos = new Vector2(pixelAdjustedRect.width / subdivideX, pixelAdjustedRect.height / subdivideY);
				Vector2 subsizeUV = new Vector2(uvRect.width / subdivideX, uvRect.height / subdivideY);
				Color32 color32 = color;
				// texelSize is one over the texture size, so these products normally come to 1 and
				// leave the UVs unscaled.
				float boundsX = texture.width * texture.texelSize.x;
				float boundsY = texture.height * texture.texelSize.y;
				for (int x = 0; x < subdivideX; x++)
				{
					for (int y = 0; y < subdivideY; y++)
					{
						// Cells are emitted column by column, each starting at the bottom.
						AddQuad(vh, new Vector2(vMin.x + (x * subsizePos.x), vMin.y + (y * subsizePos.y)), new Vector2(vMin.x + ((x + 1) * subsizePos.x), vMin.y + ((y + 1) * subsizePos.y)),
							color32, new Vector2((uvRect.xMin + (x * subsizeUV.x)) * boundsX, (uvRect.yMin + (y * subsizeUV.y)) * boundsY),
							new Vector2((uvRect.xMin + ((x + 1) * subsizeUV.x)) * boundsX, (uvRect.yMin + ((y + 1) * subsizeUV.y)) * boundsY));
					}
				}
			}
		}

		private static void AddQuad(VertexHelper vertexHelper, Vector2 posMin, Vector2 posMax, Color32 color, Vector2 uvMin, Vector2 uvMax)
		{
			var startIndex = vertexHelper.currentVertCount;

			// Vertices run bottom-left, top-left, top-right, bottom-right, and triangles 0-1-2 and
			// 2-3-0 cover the quad.
			vertexHelper.AddVert(new Vector3(posMin.x, posMin.y, 0), color, new Vector2(uvMin.x, uvMin.y));
			vertexHelper.AddVert(new Vector3(posMin.x, posMax.y, 0), color, new Vector2(uvMin.x, uvMax.y));
			vertexHelper.AddVert(new Vector3(posMax.x, posMax.y, 0), color, new Vector2(uvMax.x, uvMax.y));
			vertexHelper.AddVert(new Vector3(posMax.x, posMin.y, 0), color, new Vector2(uvMax.x, uvMin.y));

			vertexHelper.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
			vertexHelper.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
		}
	}
}
