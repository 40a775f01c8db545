// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour, the base of UI components, with its lifecycle virtuals.
namespace UnityEngine.EventSystems
{
	// The engine finds these lifecycle methods by name, so an override in a subclass is what runs.
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() {}
		protected virtual void OnEnable() {}
		protected virtual void Start() {}
		protected virtual void OnDisable() {}
		protected virtual void OnDestroy() {}
		protected virtual void OnDidApplyAnimationProperties() {}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		protected override void OnEnable()
		{
			base.OnEnable();
			if (current == null)
				current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
				current = null;
			base.OnDisable();
		}
	}
}
