using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A popup of a PopupsHolder: overlays plus GUI texts and buttons, shown while it is the holder's
/// front popup. Items are keyed by id; Push args replace the text of the items with their id.
/// </summary>
public class Popup
{
	public class ItemDesc
	{
		public ItemDesc( bool visible, string text )
		{
			this.visible = visible;
			this.text = text;
		}

		public bool visible;
		public string text;
	}

	public Popup( string name )
	{
		this.name = name;
		visible = false;
		buttonClicked = null;

		overlays = new List<Overlay>();
		items = new List<Item>();
	}

	public string Name
	{
		get { return name; }
	}

	public bool IsVisible
	{
		get { return visible; }
	}

	/// <summary>
	/// Id of the button clicked in the last GUI pass, or null.
	/// </summary>
	public string ButtonClicked
	{
		get { return buttonClicked; }
	}

	/// <summary>
	/// The overlay is hidden until the popup shows; an overlay may be shared by several popups.
	/// </summary>
	public void AddOverlay( Overlay overlay )
	{
		overlay.Visibility = false;
		overlays.Add( overlay );
	}

	public void AddGUIText( string id, Rect rect, string text, GUIStyle style )
	{
		items.Add( new Item( id, rect, text, style, false ) );
	}

	public void AddGUIButton( string id, Rect rect, string text, GUIStyle style )
	{
		items.Add( new Item( id, rect, text, style, true ) );
	}

	// Without a style the button takes the current skin's button style.
	public void AddGUIButton( string id, Rect rect, string text )
	{
		AddGUIButton( id, rect, text, null );
	}

	public void SetItems( Dictionary<string, ItemDesc> args )
	{
		ItemDesc desc;
		foreach ( Item item in items )
		{
			if ( args.TryGetValue( item.id, out desc ) )
			{
				item.visible = desc.visible;
				item.text = desc.text;
			}
		}
	}

	public void Show( bool show )
	{
		visible = show;
		foreach ( Overlay overlay in overlays )
			overlay.Visibility = show;
	}

	public void GUIUpdate()
	{
		foreach ( Item item in items )
		{
			if ( !item.visible )
				continue;

			if ( !item.button )
				GUI.Label( item.rect, item.text, item.style );
			else if ( null == item.style ? GUI.Button( item.rect, item.text ) : GUI.Button( item.rect, item.text, item.style ) )
				buttonClicked = item.id;
		}
	}

	public void ClearClick()
	{
		buttonClicked = null;
	}

	#region Protected data

	protected class Item : ItemDesc
	{
		public Item( string id, Rect rect, string text, GUIStyle style, bool button ) : base( true, text )
		{
			this.id = id;
			this.rect = rect;
			this.style = style;
			this.button = button;
		}

		public string id;
		public Rect rect;
		public GUIStyle style;
		public bool button;
	}

	protected string name;
	protected bool visible;
	protected string buttonClicked;
	protected List<Overlay> overlays;
	protected List<Item> items;

	#endregion
}
