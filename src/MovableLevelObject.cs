using UnityEngine;

/// <summary>
/// A level object that moves: its bounds follow it, and while the camera's motion blur is on it
/// hands its mesh to it every frame.
/// </summary>
public class MovableLevelObject : LevelObject
{
	protected Matrix4x4 prevLocalToWorld = Matrix4x4.identity;
	protected FSMotionBlur motionBlur;

	public override bool IsMovable
	{
		get { return true; }
	}

	/// <summary>
	/// The pose before the last physics step, as FSMotionBlur keeps its previous view.
	/// </summary>
	public Matrix4x4 PrevLocalToWorld
	{
		get { return prevLocalToWorld; }
	}

	public override void Initialize()
	{
		base.Initialize();

		prevLocalToWorld = _transform.localToWorldMatrix;
		motionBlur = FindObjectOfType( typeof( FSMotionBlur ) ) as FSMotionBlur;
	}

	private void FixedUpdate()
	{
		if( cell == null )
			return;

		prevLocalToWorld = _transform.localToWorldMatrix;
	}

	private void Update()
	{
		if( cell == null )
			return;

		// the bounds are taken as Initialize takes them
		if( renderer != null ) {
			Bounds = renderer.bounds;
		} else if( collider != null ) {
			Bounds = collider.bounds;
		} else {
			Bounds = new Bounds( _transform.position, Vector3.zero );
		}

		if( motionBlur == null || !motionBlur.enabled )
			return;

		MeshFilter filter = GetComponent<MeshFilter>();
		if( filter != null )
			motionBlur.AddDynamicMesh( this, filter.mesh );
	}
}
