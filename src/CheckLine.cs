using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A line across the track at this object's position, running along its local X for width units
/// (half on each side); its local Y is the forward direction. Level objects whose LayersMask
/// shares a bit with layersMask get OnCheckLine when they cross it.
/// </summary>
public class CheckLine : MonoBehaviour
{
	public int layersMask = 0;
	public float width = 20.0f;

	// where each object was, in line space, at the last physics step
	protected Dictionary<LevelObject, Vector3> lastPositions = new Dictionary<LevelObject, Vector3>();

	private void Awake()
	{
		ChecklinesManager.Checklines.Add( this );
	}

	private void OnDestroy()
	{
		ChecklinesManager.Checklines.Remove( this );
	}

	private void FixedUpdate()
	{
		foreach( LevelObject o in Singleton<LevelRoot>.Instance.Query( "all" ) )
		{
			if( ( o.LayersMask & layersMask ) == 0 )
				continue;

			Vector3 position = transform.InverseTransformPoint( o.transform.position );
			Vector3 last;
			if( lastPositions.TryGetValue( o, out last ) && ( last.y < 0.0f ) != ( position.y < 0.0f ) )
			{
				// where the move meets the line
				float x = last.x + ( position.x - last.x ) * last.y / ( last.y - position.y );
				if( Mathf.Abs( x ) <= width * 0.5f )
					o.SendMessage( "OnCheckLine", new ChecklinesManager.Message( this, position.y >= 0.0f ), SendMessageOptions.DontRequireReceiver );
			}
			lastPositions[o] = position;
		}
	}
}
