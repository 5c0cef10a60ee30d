using UnityEngine;

/// <summary>
/// The menu side of the game. It drives the UI while enabled and hands it to the level's Game
/// while a level runs.
/// </summary>
public class OffGame : Singleton<OffGame>
{
	#region Protected data

	protected LevelLoader levelLoader = new LevelLoader();

	#endregion

	#region Monobehaviour functions

	private void Awake()
	{
		base.Awake();
		// The menu and the camera it uses stay through level loads.
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(GameCamera.Instance.gameObject);
	}

	#endregion

	/// <summary>
	/// Back to the menu: the UI is driven from here again.
	/// </summary>
	public virtual void Run()
	{
		enabled = true;
	}

	/// <summary>
	/// Runs the loaded level; its Game drives the UI from now on.
	/// </summary>
	public virtual void Close()
	{
		levelLoader.Run();
		enabled = false;
	}

	/// <summary>
	/// The name=value argument of the page's query string ("?beginDate=110628&amp;todayDate=110705"),
	/// or defaultValue when it is not given.
	/// </summary>
	public string GetArgument(string name, string defaultValue)
	{
		string src = Application.srcValue;
		int query = src.IndexOf('?');
		if (query < 0)
			return defaultValue;

		foreach (string pair in src.Substring(query + 1).Split('&'))
		{
			string[] parts = pair.Split('=');
			if (2 == parts.Length && name == parts[0])
				return parts[1];
		}
		return defaultValue;
	}
}
