using UnityEngine;

/// <summary>
/// The scene's dynamic reflection cubemap. ChassisGraphics only reads it when its dynamicCubemap
/// flag is on, which nothing sets, and no level carries one; CubeMap stays null until a cubemap is
/// assigned.
/// </summary>
public class RacingCubemaps : Singleton<RacingCubemaps>
{
	public RenderTexture cubeMap = null;

	public RenderTexture CubeMap
	{
		get { return cubeMap; }
	}
}
