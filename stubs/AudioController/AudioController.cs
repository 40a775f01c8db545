// Stand-in for the audio toolkit's AudioController/AudioObject (global namespace): plays nothing, keeps what is playing.
using System.Collections.Generic;

public static class AudioController
{
	static readonly List<AudioObject> playing = new List<AudioObject>();
	static AudioObject music;

	/// <summary>A sound effect: its clip is a blank placeholder, so it is over at once.</summary>
	public static AudioObject Play(string audioID)
	{
		return new AudioObject(audioID);
	}

	/// <summary>The music loops until another music replaces it or it is stopped.</summary>
	public static AudioObject PlayMusic(string audioID)
	{
		if (music != null) playing.Remove(music);
		music = new AudioObject(audioID);
		playing.Add(music);
		return music;
	}

	public static bool Stop(string audioID)
	{
		bool found = playing.RemoveAll(a => a.audioID == audioID) > 0;
		if (music != null && music.audioID == audioID) music = null;
		return found;
	}

	public static bool IsPlaying(string audioID)
	{
		return playing.Exists(a => a.audioID == audioID);
	}
}

public class AudioObject
{
	internal readonly string audioID;

	internal AudioObject(string audioID)
	{
		this.audioID = audioID;
	}

	/// <summary>Seconds left to play: the placeholder clips have no length.</summary>
	public float timeUntilEnd { get { return 0f; } }
}
