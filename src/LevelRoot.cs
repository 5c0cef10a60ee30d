using UnityEngine;

/// <summary>
/// The level's root object: its transform holds the level, its cell the level objects.
/// </summary>
public class LevelRoot : Singleton<LevelRoot>
{
	protected LevelCell rootCell = new LevelCell();
	protected Layers layers = new Layers();
	protected bool objectsInitialized = false;

	public Transform Root
	{
		get { return transform; }
	}

	public LevelCell RootCell
	{
		get { return rootCell; }
	}

	public Layers Layers
	{
		get { return layers; }
	}

	/// <summary>
	/// The objects of a category, or every object for "all".
	/// </summary>
	public LevelObject[] Query( string category )
	{
		InitializeObjects();
		return rootCell.Query( category );
	}

	/// <summary>
	/// The objects of a category whose bounds meet the box.
	/// </summary>
	public LevelObject[] Query( Bounds bounds, string category )
	{
		InitializeObjects();
		return rootCell.Query( bounds, category );
	}

	/// <summary>
	/// The level's own objects join the cell before the first query. The Game's initialization
	/// queries from its Start, which may run before this component's.
	/// </summary>
	protected void InitializeObjects()
	{
		if( objectsInitialized )
			return;
		objectsInitialized = true;

		foreach( LevelObject o in FindObjectsOfType( typeof( LevelObject ) ) )
		{
			if( null == o.Cell )
				o.Initialize();
		}
	}
}
