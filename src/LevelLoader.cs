/*
 * Loads levels packaged as .unity3d bundles in two steps. Load starts a download for a level name,
 * or reuses the one already kept for it. The caller then polls IsDone or Progress, and Run opens
 * the bundle, tells the game camera and switches scenes. Calls must alternate Load then Run,
 * because both assert on isLoading.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class LevelLoader
{
	protected bool isLoading;
	
	protected string levelBeingLoaded;
	
	protected WWW www;
	
	protected UnityEngine.Object prevLevelRoot;
	
	/// <summary>
	/// Downloads stay cached by level name and are never removed, so loading a level again reuses
	/// the finished request.
	/// </summary>
	protected Dictionary< string, WWW > wwwByLevel = new Dictionary<string, WWW>();
	
	public bool IsLoading
	{
		get { return isLoading; }
	}
	
	public bool IsDone
	{
		get { DebugUtils.Assert(isLoading); return www.isDone; }
	}
	
	public float Progress
	{
		get { DebugUtils.Assert(isLoading); return www.progress; }
	}
	
	protected string GetLevelPath( string levelName )
	{
		string prependedPath;
		if( Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer ) {
			prependedPath = Application.dataPath;
		} else {
			prependedPath = "file://" + Application.dataPath.Substring(
				0, Application.dataPath.LastIndexOf('/') );
		}
		return prependedPath + "/" + levelName + ".unity3d";
	}
	
	public void Load( string levelName )
	{
		DebugUtils.Assert(!isLoading);
		isLoading = true;
		
		levelBeingLoaded = levelName;
		
		if( !wwwByLevel.TryGetValue( levelName, out www ) )
		{
			www = new WWW( GetLevelPath( levelName ) );
			wwwByLevel.Add( levelName, www );
		}
	}
	
	public void Clear()
	{
		if( null == prevLevelRoot )
		{
			return;
		}
		
		prevLevelRoot = null;
	}
	
	public void Run()
	{
		DebugUtils.Assert(isLoading);
		DebugUtils.Assert(www.isDone);
		
		Clear();
		
		// keep reference to old root object
		prevLevelRoot = www.assetBundle;
		
		// notify camera
		Singleton<GameCamera>.Instance.SendMessage( "OnLoadNewLevel", SendMessageOptions.DontRequireReceiver );
		
		// swap levels
		Application.LoadLevel( levelBeingLoaded );
		
		isLoading = false;
		levelBeingLoaded = null;
		www = null;
	}
}
