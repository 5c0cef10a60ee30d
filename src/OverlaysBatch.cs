using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The overlays that share one atlas texture, loaded from Resources; n is the number of quads the
/// batch is made for.
/// </summary>
public class OverlaysBatch
{
	public OverlaysBatch( int n, string texturePath )
	{
		texture = Resources.Load( texturePath, typeof( Texture2D ) ) as Texture2D;
		overlays = new List<Overlay>( n );
	}

	public Texture2D Texture
	{
		get { return texture; }
	}

	public List<Overlay> Overlays
	{
		get { return overlays; }
	}

	public void Add( Overlay overlay )
	{
		overlays.Add( overlay );
	}

	public void Remove( Overlay overlay )
	{
		overlays.Remove( overlay );
	}

	#region Protected data

	protected Texture2D texture;
	protected List<Overlay> overlays;

	#endregion
}
