/*
 * A MonoBehaviour whose Start and Update methods have empty bodies.
 */
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.UI;

public class SnapshotView : MonoBehaviour 
{
	void Start () 
	{
	}

	void Update()
	{
	}
}
