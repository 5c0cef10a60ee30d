using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stack of named popups. Only the front popup shows: its overlays and, from the UI's GUIUpdate,
/// its texts and buttons.
/// </summary>
public class PopupsHolder
{
	public PopupsHolder()
	{
		popups = new Dictionary<string, Popup>();
		stack = new List<Popup>();
	}

	public Popup CreatePopup( string name )
	{
		Popup popup = new Popup( name );
		popups.Add( name, popup );
		return popup;
	}

	public void Push( string name )
	{
		Push( name, null );
	}

	public void Push( string name, Dictionary<string, Popup.ItemDesc> args )
	{
		Popup popup = popups[name];
		if ( null != args )
			popup.SetItems( args );

		// A popup already in the stack moves to the front.
		stack.Remove( popup );
		stack.Add( popup );
		Refresh();
	}

	public void Pop()
	{
		stack.RemoveAt( stack.Count - 1 );
		Refresh();
	}

	public void Remove( string name )
	{
		stack.Remove( popups[name] );
		Refresh();
	}

	public void Clear()
	{
		stack.Clear();
		Refresh();
	}

	public bool IsInStack( string name )
	{
		return stack.Contains( popups[name] );
	}

	public Popup FrontPopup
	{
		get { return ( stack.Count > 0 ) ? stack[stack.Count - 1] : null; }
	}

	public void GUIUpdate()
	{
		if ( null != FrontPopup )
			FrontPopup.GUIUpdate();
	}

	public void ClearClicks()
	{
		foreach ( Popup popup in popups.Values )
			popup.ClearClick();
	}

	/// <summary>
	/// Every popup hides first, since popups may share overlays, then the front one shows.
	/// </summary>
	protected void Refresh()
	{
		foreach ( Popup popup in popups.Values )
			popup.Show( false );

		if ( null != FrontPopup )
			FrontPopup.Show( true );
	}

	#region Protected data

	protected Dictionary<string, Popup> popups;
	protected List<Popup> stack;

	#endregion
}
