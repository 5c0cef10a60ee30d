using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The sound switches: SoundsActive for the sound effects, MusicActive for the music (the looping
/// sources), and pausing of all audio while the game is paused.
/// </summary>
public class SoundsManager : Singleton<SoundsManager>
{
	#region Protected data

	protected bool soundsActive = true;
	protected bool musicActive = true;
	// The music stopped by MusicActive, played again when it is turned back on.
	protected List<AudioSource> stoppedMusic = new List<AudioSource>();
	protected List<AudioSource> pausedSources = new List<AudioSource>();

	#endregion

	#region Properties

	public bool SoundsActive
	{
		get { return soundsActive; }
		set
		{
			if (value == soundsActive)
				return;

			soundsActive = value;
			ToggleSoundsOnOff();
		}
	}

	public bool MusicActive
	{
		get { return musicActive; }
		set
		{
			if (value == musicActive)
				return;

			musicActive = value;
			if (musicActive)
			{
				foreach (AudioSource source in stoppedMusic)
					source.Play();
				stoppedMusic.Clear();
			}
			else
			{
				foreach (AudioSource source in FindObjectsOfType( typeof(AudioSource) ))
				{
					if (source.loop && source.isPlaying)
					{
						source.Stop();
						stoppedMusic.Add( source );
					}
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Called when SoundsActive changes, after it has its new value.
	/// </summary>
	protected virtual void ToggleSoundsOnOff()
	{
	}

	/// <summary>
	/// Plays a sound effect, unless sounds are off.
	/// </summary>
	public void PlaySound( AudioSource sound )
	{
		if (soundsActive)
			sound.Play();
	}

	/// <summary>
	/// Pauses every playing source until Resume.
	/// </summary>
	public virtual void Pause()
	{
		pausedSources.Clear();
		foreach (AudioSource source in FindObjectsOfType( typeof(AudioSource) ))
		{
			if (source.isPlaying)
			{
				source.Pause();
				pausedSources.Add( source );
			}
		}
	}

	public virtual void Resume()
	{
		// A level that ended while paused took its sources with it.
		foreach (AudioSource source in pausedSources)
			if (null != source)
				source.Play();
		pausedSources.Clear();
	}
}
