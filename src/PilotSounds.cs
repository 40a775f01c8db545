/*
 * Gives other components one public method per inspector-assigned AudioSource to start that sound
 * on demand.
 */
using UnityEngine;

public class PilotSounds : MonoBehaviour
{
    /// <summary>
    /// Each source must be assigned in the inspector, or its Play method throws when called.
    /// </summary>
    [SerializeField] protected AudioSource monkeySource;
    [SerializeField] protected AudioSource oceanSource;
    [SerializeField] protected AudioSource wildlifeSource;
    [SerializeField] protected AudioSource wirlwindSource;
    [SerializeField] protected AudioSource transitionSource;

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    /// <summary>
    /// AudioSource.Play restarts a clip that is already playing rather than layering a second copy.
    /// </summary>
    public void PlayMonkey()
    {
        monkeySource.Play();
    }

    public void PlayOcean()
    {
        oceanSource.Play();
    }

    public void PlayWildlife()
    {
        wildlifeSource.Play();
    }

    public void PlayWirlwind()
    {
        wirlwindSource.Play();
    }

    public void PlayTransition()
    {
        transitionSource.Play();
    }


}
