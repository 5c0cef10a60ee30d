using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cell of the level holding its objects, indexed by category. The level is one cell, the root.
/// </summary>
public class LevelCell
{
	protected List<LevelObject> objects = new List<LevelObject>();
	protected Dictionary<string, List<LevelObject>> categories = new Dictionary<string, List<LevelObject>>();

	public LevelCell FindObjectContainmentCell( LevelObject obj )
	{
		return this;
	}

	public void AttachObject( LevelObject obj )
	{
		objects.Add( obj );
		AddToCategory( obj, obj.Category );
	}

	public void DetachObject( LevelObject obj )
	{
		objects.Remove( obj );
		RemoveFromCategory( obj, obj.Category );
	}

	public void NotifyObjectCategory( LevelObject obj, string oldCategory, string newCategory )
	{
		RemoveFromCategory( obj, oldCategory );
		AddToCategory( obj, newCategory );
	}

	public void NotifyObjectLayersMask( LevelObject obj, int oldMask, int newMask )
	{
		// Masks are read from the objects themselves when they are looked for.
	}

	/// <summary>
	/// The objects of that category in the order they came, or every object for "all".
	/// </summary>
	public LevelObject[] Query( string category )
	{
		if( "all" == category )
			return objects.ToArray();

		List<LevelObject> list;
		if( !categories.TryGetValue( category, out list ) )
			return new LevelObject[0];
		return list.ToArray();
	}

	public LevelObject[] Query( Bounds bounds, string category )
	{
		List<LevelObject> found = new List<LevelObject>();
		foreach( LevelObject o in Query( category ) )
		{
			if( o.Bounds.Intersects( bounds ) )
				found.Add( o );
		}
		return found.ToArray();
	}

	protected void AddToCategory( LevelObject obj, string category )
	{
		if( null == category )
			return;

		List<LevelObject> list;
		if( !categories.TryGetValue( category, out list ) )
		{
			list = new List<LevelObject>();
			categories.Add( category, list );
		}
		list.Add( obj );
	}

	protected void RemoveFromCategory( LevelObject obj, string category )
	{
		List<LevelObject> list;
		if( null != category && categories.TryGetValue( category, out list ) )
			list.Remove( obj );
	}
}
