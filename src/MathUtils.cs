using UnityEngine;

/// <summary>
/// The world is Z up and Y forward.
/// </summary>
public static class MathUtils
{
	public static readonly Vector3 Vector3Up = new Vector3( 0.0f, 0.0f, 1.0f );
	public static readonly Vector3 Vector3Forward = new Vector3( 0.0f, 1.0f, 0.0f );
	public static readonly Vector3 Vector3Right = new Vector3( 1.0f, 0.0f, 0.0f );

	public const float ToRadians = Mathf.Deg2Rad;
	public const float Epsilon = 0.00001f;

	/// <summary>
	/// The rotation of the matrix's 3x3 part (columns 1 and 2 are its up and forward axes).
	/// </summary>
	public static Quaternion QuaternionFromMatrix( Matrix4x4 m )
	{
		return Quaternion.LookRotation( m.GetColumn( 2 ), m.GetColumn( 1 ) );
	}

	/// <summary>
	/// A rotation matrix; column 3 is (0,0,0,1).
	/// </summary>
	public static Matrix4x4 MatrixFromQuaternion( Quaternion q )
	{
		return Matrix4x4.TRS( Vector3.zero, q, Vector3.one );
	}
}
