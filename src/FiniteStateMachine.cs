using UnityEngine;

/// <summary>
/// Runs one state at a time on its GameObject. The state is executed every frame, on Unity's clock
/// or, with ManualUpdate, on TimeSource, and then not while that clock is paused.
/// </summary>
public class FiniteStateMachine : MonoBehaviour, FiniteStateMachine.ObjectBase
{
	/// <summary>
	/// What a state runs on.
	/// </summary>
	public interface ObjectBase
	{
		GameObject GameObject { get; }
	}

	public class StateBase
	{
		public virtual void OnEnter( ObjectBase self, float time )
		{
		}

		public virtual void OnExec( ObjectBase self, float time )
		{
		}

		public virtual void OnExit( ObjectBase self, float time )
		{
		}
	}

	/// <summary>
	/// The state that does nothing; a new machine starts in it.
	/// </summary>
	public static StateBase VoidState = new StateBase();

	#region Protected data

	protected StateBase state = VoidState;
	protected bool manualUpdate = false;
	protected TimeSource timeSource = null;

	#endregion

	#region Properties

	public GameObject GameObject
	{
		get { return gameObject; }
	}

	/// <summary>
	/// Setting it exits the old state and enters the new one at once, also from inside OnExec.
	/// </summary>
	public StateBase State
	{
		get { return state; }
		set
		{
			state.OnExit( this, CurrentTime );
			state = value;
			state.OnEnter( this, CurrentTime );
		}
	}

	public bool ManualUpdate
	{
		get { return manualUpdate; }
		set { manualUpdate = value; }
	}

	public TimeSource TimeSource
	{
		get { return timeSource; }
		set { timeSource = value; }
	}

	protected float CurrentTime
	{
		get { return manualUpdate ? timeSource.TotalTime : Time.time; }
	}

	#endregion

	#region Monobehaviour functions

	// After the frame's updates, so a camera state sees the cars where they are drawn.
	private void LateUpdate()
	{
		if (manualUpdate && timeSource.IsPaused)
			return;

		state.OnExec( this, CurrentTime );
	}

	#endregion
}
