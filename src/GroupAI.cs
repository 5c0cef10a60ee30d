/*
 * Keeps a group of AI vehicles near groupDistance ahead of the player on the track by nudging each
 * vehicle's skill, at most once per deltaTime. Each vehicle's skill when added is kept as its
 * base. After Reset, each run instead moves every skill back toward its base by at most a small
 * random step. Once all skills are within 0.001 of their bases, the group is emptied and reset
 * ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroupAI
{
	#region Public API

	public GroupAI( GameObject _player )
	{
		player = _player.GetComponent<VehicleRaceData>();
	}

	public float GroupDistance
	{
		get { return groupDistance; }
		set { groupDistance = value; }
	}

	public void Setup( float _minSkill, float _maxSkill, float _deltaThreshold, float _deltaSkill, float _deltaMultiplier, float _deltaTime )
	{
		minSkill = _minSkill;
		maxSkill = _maxSkill;
		deltaThreshold = _deltaThreshold;
		deltaSkill = _deltaSkill;
		deltaMultiplier = _deltaMultiplier;
		deltaTime = _deltaTime;
	}

	public void Reset()
	{
		reset = true;
	}

	public void AddVehicle( GameObject vehicle )
	{
		VehicleAI ai = vehicle.GetComponent<VehicleAI>();
		VehicleRaceData data = vehicle.GetComponent<VehicleRaceData>();

		vehicles.Add( new KeyValuePair<VehicleAI, VehicleRaceData>( ai, data ) );
		baseSkills.Add( ai.Skill );
	}

	/// <summary>
	/// Restores the vehicle's base skill before dropping it; a vehicle not in the group is ignored.
	/// </summary>
	public void RemoveVehicle( GameObject vehicle )
	{
		VehicleAI ai = vehicle.GetComponent<VehicleAI>();
		VehicleRaceData data = vehicle.GetComponent<VehicleRaceData>();

		int i = 0;
		foreach ( KeyValuePair<VehicleAI, VehicleRaceData> t in vehicles )
		{
			if ( ai == t.Key && data == t.Value )
			{
				ai.Skill = baseSkills[i];
				vehicles.RemoveAt( i );
				baseSkills.RemoveAt( i );
				break;
			}

			i++;
		}
	}

	public void Update( float t )
	{
		float dt = t - timestamp;
		if ( dt < deltaTime )
			return;

		// With deltaTime 0.3, a run at t=1.0 with dt 0.35 sets timestamp to 0.95, so the next run
		// needs t ≥ 1.25.
		timestamp = t + deltaTime - dt;

		float playerPos = player.RaceTrackPosition;

		int i = -1;
		bool finished = true;

		foreach ( KeyValuePair<VehicleAI, VehicleRaceData> v in vehicles )
		{
			i++;

			// At deltaSkill 0.05, drift lies in [0.045, 0.055].
			float drift = deltaSkill * ( 0.9f + UnityEngine.Random.value * 0.2f );

			float skill = v.Key.Skill;

			if ( reset )
			{
				float skillGap = baseSkills[i] - skill;

				// A gap within 0.001 counts as settled; a larger gap moves by at most drift, so
				// the skill never overshoots its base.
				if ( skillGap > 0.001f )
				{
					finished = false;
					skill += Mathf.Min( skillGap, drift );
				}
				else if ( skillGap < -0.001f )
				{
					finished = false;
					skill += Mathf.Max( skillGap, -drift );
				}
			}
			else
			{
				float deltaPos = v.Value.RaceTrackPosition - playerPos;

				// We want to have the AI within deltaThreshold of groupDistance ahead of the player
				//
				float distDelta = groupDistance - deltaPos;
				// Inside ±deltaThreshold of groupDistance, skill is left alone; outside, the
				// change grows with the excess. With distDelta 3, deltaThreshold 1, drift 0.05 and
				// multiplier 0.125, skill rises by 0.0125, capped at maxSkill.
				if ( distDelta > deltaThreshold )
				{
					skill = Mathf.Min( maxSkill, skill + ( drift * ( distDelta - deltaThreshold ) * deltaMultiplier ) );
				}
				else if ( distDelta < -deltaThreshold )
				{
					skill = Mathf.Max( minSkill, skill + ( drift * ( distDelta + deltaThreshold ) * deltaMultiplier ) );
				}
			}

			v.Key.Skill = skill;
		}

		// After this clear, vehicles must be added again before the group is steered.
		if ( reset && finished )
		{
			vehicles.Clear();
			baseSkills.Clear();
			reset = false;
		}
	}

	#endregion

	#region Protected data and functions

	private GroupAI()
	{
	}

	protected VehicleRaceData player;
	protected float groupDistance;
	protected float timestamp;
	protected bool reset;
	protected List<KeyValuePair<VehicleAI, VehicleRaceData>> vehicles = new List<KeyValuePair<VehicleAI, VehicleRaceData>>();
	protected List<float> baseSkills = new List<float>();

	protected float minSkill = 0.65f;
	protected float maxSkill = 0.85f;

	protected float deltaThreshold = 1.0f;
	protected float deltaSkill = 0.05f;
	protected float deltaMultiplier = 0.125f;
	protected float deltaTime = 0.3f;

	#endregion
}
