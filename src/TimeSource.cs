using UnityEngine;

/// <summary>
/// A pausable clock in seconds, advanced once a frame by its owner. Pauses nest: each Pause is
/// undone by one Resume.
/// </summary>
public class TimeSource
{
	#region Protected data

	protected float totalTime = 0.0f;
	protected float deltaTime = 0.0f;
	protected int pauseCount = 0;

	#endregion

	public float TotalTime
	{
		get { return totalTime; }
	}

	public float DeltaTime
	{
		get { return deltaTime; }
	}

	public bool IsPaused
	{
		get { return pauseCount > 0; }
	}

	public void Reset()
	{
		totalTime = 0.0f;
		deltaTime = 0.0f;
		pauseCount = 0;
	}

	public void Update()
	{
		deltaTime = IsPaused ? 0.0f : Time.deltaTime;
		totalTime += deltaTime;
	}

	public void Pause()
	{
		++pauseCount;
	}

	public void Resume()
	{
		if (pauseCount > 0)
			--pauseCount;
	}
}
