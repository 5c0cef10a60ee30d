/*
 * Extends the sound manager so every VehicleSounds component follows SoundsActive after a toggle
 * or a resume.
 */
using UnityEngine;

public class RacingSoundsMng : SoundsManager
{
	public static new RacingSoundsMng Instance { get { return Singleton<SoundsManager>.Instance as RacingSoundsMng; } }

	protected override void ToggleSoundsOnOff()
	{
		base.ToggleSoundsOnOff();
		RefreshState();
	}

	/// <summary>
	/// Searches the whole scene on each call, so cars created later are covered too.
	/// </summary>
	protected void RefreshState()
	{
		VehicleSounds[] vehSounds = FindObjectsOfType(typeof(VehicleSounds)) as VehicleSounds[];
		foreach (VehicleSounds veh in vehSounds)
		{
			veh.enabled = SoundsActive;
		}
	}

	public override void Pause()
	{
		base.Pause();
	}
	public override void Resume()
	{
		base.Resume();
		RefreshState();
	}
}
