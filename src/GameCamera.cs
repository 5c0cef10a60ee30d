/*
 * A singleton camera holder whose state machine and fader exist only after Initialize adds them as
 * components. Until then, both accessors return null.
 */
using UnityEngine;

public class GameCamera : Singleton<GameCamera>
{
	#region Protected data

	protected FiniteStateMachine fsm;
	protected CameraFader fader;

	#endregion

	#region Monobehaviour functions

	private void Awake()
	{
		base.Awake();
		fsm = null;
		fader = null;
	}

	#endregion

	public void Initialize()
	{
		fsm = gameObject.AddComponent<FiniteStateMachine>();
		fader = gameObject.AddComponent<CameraFader>();
	}

	public CameraFader Fader
	{
		get { return fader; }
	}

	public FiniteStateMachine FSM
	{
		get { return fsm; }
	}
}
