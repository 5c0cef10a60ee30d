using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's named layers: each registered name gets one bit of a LevelObject's LayersMask.
/// </summary>
public class Layers
{
	protected List<string> names = new List<string>();

	public void Register( string name )
	{
		names.Add( name );
	}

	public bool Exist( string name )
	{
		return names.Contains( name );
	}

	/// <summary>
	/// "A;B" gives the bits of A and B; names not registered add no bit.
	/// </summary>
	public int StringToMask( string layers )
	{
		int mask = 0;
		foreach( string name in layers.Split( ';' ) )
		{
			int index = names.IndexOf( name );
			if( index >= 0 )
				mask |= 1 << index;
		}
		return mask;
	}

	/// <summary>
	/// Puts every level object that has a bit of mask on the Unity layer of that name.
	/// </summary>
	public void MapUnityLayer( string unityLayer, int mask )
	{
		int layer = LayerMask.NameToLayer( unityLayer );
		foreach( LevelObject o in Singleton<LevelRoot>.Instance.Query( "all" ) )
		{
			if( ( o.LayersMask & mask ) != 0 )
				o.gameObject.layer = layer;
		}
	}
}
