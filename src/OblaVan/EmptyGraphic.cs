using UnityEngine;
using UnityEngine.UI;

namespace OblaVan
{
	/// <summary>
	/// Componente auxiliar que não gera malha, apenas permite usar
	/// o <see cref="Graphic.raycastTarget"/> sem ocupar espaço.
	/// </summary>
	public class EmptyGraphic : Graphic
	{
		/// <summary>
		/// No vertices are emitted, so it still takes raycasts but draws nothing.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}
}
