using UnityEngine;

/// <summary>
/// One textured quad of a batch: the ImageRect part of the batch's atlas drawn at ScreenRect.
/// Both rects are in pixels with a top-left origin, as GUI rects are. Transform is applied in
/// screen space on top of ScreenRect, as GUI.matrix would be.
/// </summary>
public class Overlay
{
	public Overlay( OverlaysBatch batch, Matrix4x4 transform, Rect screenRect, Rect imageRect, Color color )
	{
		this.batch = batch;
		this.transform = transform;
		this.screenRect = screenRect;
		this.imageRect = imageRect;
		this.color = color;
		visible = true;

		batch.Add( this );
	}

	/// <summary>
	/// Rotation by angle degrees (clockwise on screen) about a screen pixel, like
	/// GUIUtility.RotateAroundPivot.
	/// </summary>
	public static Matrix4x4 RotateAroundPivot( float angle, Vector2 pivot )
	{
		return Matrix4x4.TRS( new Vector3( pivot.x, pivot.y, 0 ), Quaternion.Euler( 0, 0, angle ), Vector3.one ) *
			Matrix4x4.TRS( new Vector3( -pivot.x, -pivot.y, 0 ), Quaternion.identity, Vector3.one );
	}

	public void Destroy()
	{
		batch.Remove( this );
	}

	public OverlaysBatch Batch
	{
		get { return batch; }
	}

	public Matrix4x4 Transform
	{
		get { return transform; }
		set { transform = value; }
	}

	public Rect ScreenRect
	{
		get { return screenRect; }
		set { screenRect = value; }
	}

	public Rect ImageRect
	{
		get { return imageRect; }
		set { imageRect = value; }
	}

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public bool Visibility
	{
		get { return visible; }
		set { visible = value; }
	}

	#region Protected data

	protected OverlaysBatch batch;
	protected Matrix4x4 transform;
	protected Rect screenRect;
	protected Rect imageRect;
	protected Color color;
	protected bool visible;

	#endregion
}
