/*
 * Mesh effect that replaces a Simple Image's quad with its sprite's own mesh, so only the sprite's
 * polygon is drawn, stretched to the RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace UnityEngine.UI {
	[RequireComponent(typeof(Image))]
	[AddComponentMenu("UI/Effects/PolygonImage", 16)]
	public class PolygonImage : BaseMeshEffect {
		
		protected PolygonImage() {}

		public override void ModifyMesh(VertexHelper vh) {
			var image = base.GetComponent<Image>();
			if (image.type != Image.Type.Simple) {
				return;
			}

			// With no sprite the image's own quad is kept; otherwise its vertices, uv and triangles are read directly.
			var sprite = image.overrideSprite;
			if (sprite == null) {
				return;
			}
			var rect = image.rectTransform.rect;
			var min = rect.min;
			var max = rect.max;
			int vertexCount = sprite.vertices.Length;
			var vertexList = new List<UIVertex>(vertexCount);
			var verticesCenter = (Vector2)sprite.bounds.center;
			var verticesBoundsSizeRatio = new Vector2(1.0f / sprite.bounds.size.x, 1.0f / sprite.bounds.size.y);
			for (int i = 0; i < vertexCount; i++) {
				var vertex = new UIVertex();
				// Each vertex is normalised against the sprite bounds to 0..1. A vertex on the
				// bounds' left edge gives 0 and lands at rect.min.x, and the centre gives 0.5 and
				// lands in the rect's middle.
				var xx = (sprite.vertices[i].x - verticesCenter.x) * verticesBoundsSizeRatio.x + 0.5f;
				var yy = (sprite.vertices[i].y - verticesCenter.y) * verticesBoundsSizeRatio.y + 0.5f;
				vertex.position = new Vector2(Mathf.Lerp(min.x, max.x, xx), Mathf.Lerp(min.y, max.y, yy));
				vertex.color = image.color;
				vertex.uv0 = sprite.uv[i];
				vertexList.Add (vertex);
			}

			vertexCount = sprite.triangles.Length;
			var triangles = new List<int>(vertexCount);
			for (int i = 0; i < vertexCount; i++) {
				triangles.Add(sprite.triangles[i]);
			}

			// The quad already in the helper is discarded, so only the sprite mesh is emitted,
			// with its own uv and triangle order.
			vh.Clear();
			vh.AddUIVertexStream(vertexList, triangles);
		}
	}
}
