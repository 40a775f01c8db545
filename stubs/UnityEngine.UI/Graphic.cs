// Stand-in for UnityEngine.UI (Unity UI): Graphic and MaskableGraphic as value holders (no rendering), VertexHelper, mesh effects.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// UI graphics keep their colour, material and raycast flag, and can build a quad mesh into a
	/// VertexHelper, but nothing here uploads that mesh or schedules canvas rebuilds.
	/// </summary>
	public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

	public interface ICanvasElement
	{
		void Rebuild(CanvasUpdate executing);
		Transform transform { get; }
		void LayoutComplete();
		void GraphicUpdateComplete();
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		protected static Texture2D s_WhiteTexture = null;

		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;
		[SerializeField] protected Material m_Material;

		protected Graphic()
		{
			if (s_WhiteTexture == null)
				s_WhiteTexture = Texture2D.whiteTexture;
		}

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				var r = GetComponent<CanvasRenderer>();
				return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
			}
		}

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value)
					return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

		public virtual Material material
		{
			get { return m_Material; }
			set
			{
				if (m_Material == value)
					return;
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public virtual Texture mainTexture { get { return s_WhiteTexture; } }

		protected bool useLegacyMeshGeneration { get; set; }

		// No rendering here: marking dirty has nothing to rebuild.
		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		public virtual void SetLayoutDirty() {}
		public virtual void SetVerticesDirty() {}
		public virtual void SetMaterialDirty() {}

		public virtual void SetNativeSize() {}

		/// <summary>
		/// This returns the rect unsnapped, whereas Unity snaps it to whole pixels when the canvas
		/// is pixel perfect.
		/// </summary>
		public Rect GetPixelAdjustedRect()
		{
			return rectTransform.rect;
		}

		// The fade has no frames to run in: the renderer's alpha takes the target at once.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			canvasRenderer.SetAlpha(alpha);
		}

		// The default mesh: one quad over the rect in the graphic's colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			var r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	// Holds the vertices and triangle indices of a UI mesh.
	public class VertexHelper
	{
		readonly List<Vector3> positions = new List<Vector3>();
		readonly List<Color32> colors = new List<Color32>();
		readonly List<Vector2> uvs = new List<Vector2>();
		readonly List<int> indices = new List<int>();

		public int currentVertCount { get { return positions.Count; } }

		public void Clear()
		{
			positions.Clear();
			colors.Clear();
			uvs.Clear();
			indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			positions.Add(position);
			colors.Add(color);
			uvs.Add(uv0);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			indices.Add(idx0);
			indices.Add(idx1);
			indices.Add(idx2);
		}

		// Appends the vertices and the indices as given (callers Clear first).
		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			foreach (var v in verts)
				AddVert(v.position, v.color, v.uv0);
			this.indices.AddRange(indices);
		}
	}

	/// <summary>
	/// Unity's Graphic runs each enabled effect's ModifyMesh during its mesh rebuild, but this
	/// Graphic has no rebuild that would call it.
	/// </summary>
	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}
}
