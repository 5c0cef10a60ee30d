using UnityEngine;

/// <summary>
/// The level's game: it owns the game clock and drives the UI and the level hooks from its own
/// Unity messages.
/// </summary>
public class Game : Singleton<Game>
{
	#region Protected data

	protected UI ui = null;
	protected TimeSource timeSource = null;
	// The pause state last seen on the clock, so the hooks run only when it changes.
	protected bool paused = false;

	#endregion

	#region Properties

	public UI UI
	{
		get { return ui; }
		protected set { ui = value; }
	}

	public TimeSource TimeSource
	{
		get { return timeSource; }
	}

	#endregion

	#region Hooks

	protected virtual void OnInitializationBefore()
	{
	}

	protected virtual void OnInitializationAfter()
	{
	}

	protected virtual void OnUpdateBefore()
	{
	}

	public virtual void OnGamePaused()
	{
	}

	public virtual void OnGameResumed()
	{
	}

	#endregion

	#region Monobehaviour functions

	private void Start()
	{
		timeSource = new TimeSource();
		timeSource.Reset();

		// The camera outlives the level, so only the first level adds its FSM and fader.
		if (null == GameCamera.Instance.FSM)
			GameCamera.Instance.Initialize();

		OnInitializationBefore();
		OnInitializationAfter();
	}

	private void Update()
	{
		timeSource.Update();
		OnUpdateBefore();
		// Last, because the UI may end the level here and destroy this Game.
		ui.UpdateBefore();
	}

	private void LateUpdate()
	{
		CheckPause();
		ui.UpdateAfter();
	}

	private void OnGUI()
	{
		ui.GUIUpdate();
	}

	protected new void OnDestroy()
	{
		// The level can end while paused (quit from the pause popup), so the pause is undone for
		// the menu, and the camera stops following the level's cars.
		if (paused)
		{
			paused = false;
			Time.timeScale = 1.0f;
			OnGameResumed();
		}
		if (GameCamera.IsValid && null != GameCamera.Instance.FSM)
			GameCamera.Instance.FSM.State = FiniteStateMachine.VoidState;

		base.OnDestroy();
	}

	#endregion

	/// <summary>
	/// Runs the pause hooks when the clock goes into or out of pause. A zero time scale stops the
	/// physics steps, so the cars stand still while paused.
	/// </summary>
	protected void CheckPause()
	{
		if (timeSource.IsPaused == paused)
			return;

		paused = timeSource.IsPaused;
		Time.timeScale = paused ? 0.0f : 1.0f;

		if (paused)
			OnGamePaused();
		else
			OnGameResumed();
	}
}
