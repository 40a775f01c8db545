using UnityEngine;

/// <summary>
/// Has no behaviour; the empty Start and Update only give the component a place on an object.
/// </summary>
public class FightButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
