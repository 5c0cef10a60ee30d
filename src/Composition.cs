using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A nine-slice frame: imageRect is cut along center (in pixels inside imageRect) into corners,
/// edges and middle; the corners keep their size on screen and the edges and middle stretch to fill
/// screenRect. The middle is drawn only when drawCenter is set.
/// </summary>
public class Composition
{
	public Composition( OverlaysBatch batch, Matrix4x4 transform, Rect center, Rect screenRect, Rect imageRect, bool drawCenter, Color color )
	{
		overlays = new List<Overlay>();

		// Widths and heights of the three columns and rows, in the image and on screen.
		float[] iw = { center.x, center.width, imageRect.width - center.xMax };
		float[] ih = { center.y, center.height, imageRect.height - center.yMax };
		float[] sw = { iw[0], screenRect.width - iw[0] - iw[2], iw[2] };
		float[] sh = { ih[0], screenRect.height - ih[0] - ih[2], ih[2] };

		float iy = imageRect.y, sy = screenRect.y;
		for ( int row = 0; row < 3; ++row )
		{
			float ix = imageRect.x, sx = screenRect.x;
			for ( int col = 0; col < 3; ++col )
			{
				// Empty slices are skipped.
				if ( iw[col] > 0 && ih[row] > 0 && ( drawCenter || row != 1 || col != 1 ) )
				{
					overlays.Add( new Overlay( batch, transform,
						new Rect( sx, sy, sw[col], sh[row] ),
						new Rect( ix, iy, iw[col], ih[row] ),
						color ) );
				}
				ix += iw[col];
				sx += sw[col];
			}
			iy += ih[row];
			sy += sh[row];
		}
	}

	public bool Visibility
	{
		set
		{
			foreach ( Overlay overlay in overlays )
				overlay.Visibility = value;
		}
	}

	public void Destroy()
	{
		foreach ( Overlay overlay in overlays )
			overlay.Destroy();

		overlays.Clear();
	}

	#region Protected data

	protected List<Overlay> overlays;

	#endregion
}
