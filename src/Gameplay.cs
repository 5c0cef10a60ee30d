/*
 * A state machine that keeps a start state, VoidState until set, and switches back to it on each
 * Reset.
 */
using UnityEngine;

public class Gameplay : FiniteStateMachine
{
	#region Protected data

	protected FiniteStateMachine.StateBase startState = FiniteStateMachine.VoidState;

	#endregion

	public void Reset()
	{
		State = startState;
	}

	public FiniteStateMachine.StateBase StartState
	{
		get { return startState; }
		set { startState = value; }
	}
}
