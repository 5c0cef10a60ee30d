using UnityEngine;

/// <summary>
/// Covers the screen with FadeTexture and fades it in or out. The fade runs on Time.deltaTime,
/// the game's time, so it holds while the game is paused or the fader is disabled.
/// </summary>
public class CameraFader : MonoBehaviour
{
	#region Protected data

	protected Texture2D fadeTexture = null;
	protected float duration = 0.0f;
	protected float elapsed = 0.0f;
	protected bool fadingIn = true;
	protected bool isFading = false;

	#endregion

	#region Properties

	public Texture2D FadeTexture
	{
		get { return fadeTexture; }
		set { fadeTexture = value; }
	}

	public bool IsFading
	{
		get { return isFading; }
	}

	/// <summary>
	/// Progress of the last fade, from 0 to 1 in either direction.
	/// </summary>
	public float Percent
	{
		get { return (duration > 0.0f) ? elapsed / duration : 1.0f; }
	}

	#endregion

	/// <summary>
	/// From covered to clear.
	/// </summary>
	public void FadeIn( float seconds )
	{
		StartFade( seconds, true );
	}

	/// <summary>
	/// From clear to covered; the screen stays covered afterwards.
	/// </summary>
	public void FadeOut( float seconds )
	{
		StartFade( seconds, false );
	}

	/// <summary>
	/// Stops any fade and clears the screen.
	/// </summary>
	public void Reset()
	{
		isFading = false;
		fadingIn = true;
		elapsed = duration;
	}

	protected void StartFade( float seconds, bool fadeIn )
	{
		duration = seconds;
		elapsed = 0.0f;
		fadingIn = fadeIn;
		isFading = true;
	}

	#region Monobehaviour functions

	private void Update()
	{
		if (!isFading)
			return;

		elapsed = Mathf.Min( elapsed + Time.deltaTime, duration );
		isFading = elapsed < duration;
	}

	private void OnGUI()
	{
		float alpha = fadingIn ? 1.0f - Percent : Percent;
		if (alpha <= 0.0f || null == fadeTexture)
			return;

		// Drawn over the rest of the GUI.
		GUI.depth = -1;
		Color color = GUI.color;
		GUI.color = new Color( color.r, color.g, color.b, alpha );
		GUI.DrawTexture( new Rect( 0.0f, 0.0f, Screen.width, Screen.height ), fadeTexture );
		GUI.color = color;
	}

	#endregion
}
