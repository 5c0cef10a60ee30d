using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the camera and draws every visible overlay of every registered batch each frame,
/// underneath the pages' GUI.
/// </summary>
public class OverlaysLayer : MonoBehaviour
{
	public void AddBatch( OverlaysBatch batch )
	{
		// A batch registered later draws underneath the ones registered before it.
		batches.Insert( 0, batch );
	}

	public void RemoveBatch( OverlaysBatch batch )
	{
		batches.Remove( batch );
	}

	#region Monobehaviour functions

	private void OnGUI()
	{
		// Higher depth draws below the other scripts' GUI.
		GUI.depth = 1;

		Matrix4x4 guiMatrix = GUI.matrix;

		foreach ( OverlaysBatch batch in batches )
		{
			Texture2D texture = batch.Texture;

			foreach ( Overlay overlay in batch.Overlays )
			{
				if ( !overlay.Visibility )
					continue;

				// The source rect is in UV space, whose origin is the bottom-left corner.
				Rect image = overlay.ImageRect;
				Rect source = new Rect( image.x / texture.width, 1.0f - image.yMax / texture.height,
					image.width / texture.width, image.height / texture.height );

				// Graphics.DrawTexture takes (0.5, 0.5, 0.5, 0.5) as the neutral tint.
				Color c = overlay.Color;

				GUI.matrix = overlay.Transform;
				Graphics.DrawTexture( overlay.ScreenRect, texture, source, 0, 0, 0, 0,
					new Color( c.r * 0.5f, c.g * 0.5f, c.b * 0.5f, c.a * 0.5f ) );
			}
		}

		GUI.matrix = guiMatrix;
	}

	#endregion

	#region Protected data

	protected List<OverlaysBatch> batches = new List<OverlaysBatch>();

	#endregion
}
