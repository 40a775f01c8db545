/*
 * Base class for the social connections that SocialManager drives. Init stores the manager;
 * Destroy clears the manager and every OnUpdate listener. Subclasses supply connect, logout and
 * the two state checks.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class BaseConnection : MonoBehaviour {

	protected SocialManager manager;

	[SerializeField]
	public bool isEnabled = true;

	[SerializeField]
	public bool connectOnInit = true;

	[SerializeField]
	public bool hasAchievements = false;

	[SerializeField]
	public bool hasEvents = false;

	[HideInInspector]
	public UnityEvent OnUpdate = new UnityEvent();

	public virtual void Init(SocialManager MANAGER) {
		manager = MANAGER;
	}

	public virtual void Destroy() {
		OnUpdate.RemoveAllListeners();
		manager = null;
	}

	public abstract bool IsConnected { get; }

	public abstract bool IsLoggedIn { get; }

	public abstract void Connect();

	public abstract void Logout();
}
