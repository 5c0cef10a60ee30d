using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the game's UI: one current page state, named overlay batches drawn by the camera's
/// OverlaysLayer and named popup stacks. The owner drives it each frame: UpdateBefore from Update,
/// UpdateAfter from LateUpdate and GUIUpdate from OnGUI.
/// </summary>
public class UI
{
	public class StateType
	{
		public virtual void OnEnter( UI self, float time ) {}
		public virtual void OnExec( UI self, float time ) {}
		public virtual void OnGUIExec( UI self, float time ) {}
		public virtual void OnExit( UI self, float time ) {}
	}

	public UI()
	{
		batches = new Dictionary<string, OverlaysBatch>();
		holders = new Dictionary<string, PopupsHolder>();
	}

	public TimeSource TimeSource
	{
		get { return timeSource; }
		set { timeSource = value; }
	}

	/// <summary>
	/// Switching is immediate: the old state exits, then the new one enters.
	/// </summary>
	public StateType State
	{
		get { return state; }
		set
		{
			if ( null != state )
				state.OnExit( this, timeSource.TotalTime );

			state = value;

			if ( null != state )
				state.OnEnter( this, timeSource.TotalTime );
		}
	}

	public OverlaysBatch RegisterBatch( string name, int n, string texturePath )
	{
		OverlaysBatch batch = new OverlaysBatch( n, texturePath );
		batches.Add( name, batch );
		layer.AddBatch( batch );
		return batch;
	}

	public OverlaysBatch GetBatch( string name )
	{
		return batches[name];
	}

	public PopupsHolder RegisterPopupsHolder( string name )
	{
		PopupsHolder holder = new PopupsHolder();
		holders.Add( name, holder );
		return holder;
	}

	public PopupsHolder GetPopupHolder( string name )
	{
		return holders[name];
	}

	public virtual void Initialize()
	{
	}

	public virtual void Destroy()
	{
		foreach ( OverlaysBatch batch in batches.Values )
			layer.RemoveBatch( batch );

		batches.Clear();
		holders.Clear();
	}

	public virtual void UpdateBefore()
	{
		Update();
	}

	/// <summary>
	/// Popup clicks recorded in the last GUI pass were read in UpdateBefore; they are dropped here
	/// so each click is handled once.
	/// </summary>
	public virtual void UpdateAfter()
	{
		foreach ( PopupsHolder holder in holders.Values )
			holder.ClearClicks();
	}

	/// <summary>
	/// The page draws first, then the front popup of each holder draws its texts and buttons on top.
	/// </summary>
	public virtual void GUIUpdate()
	{
		if ( null != state )
			state.OnGUIExec( this, timeSource.TotalTime );

		foreach ( PopupsHolder holder in holders.Values )
			holder.GUIUpdate();
	}

	protected void Update()
	{
		if ( null != state )
			state.OnExec( this, timeSource.TotalTime );
	}

	#region Protected data

	protected OverlaysLayer layer;
	protected TimeSource timeSource;
	protected StateType state;

	protected Dictionary<string, OverlaysBatch> batches;
	protected Dictionary<string, PopupsHolder> holders;

	#endregion
}
