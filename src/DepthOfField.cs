/*
 * Depth-of-field camera effect that blurs a downsampled copy of the frame and blends it with the
 * sharp frame. Start disables the component unless image effects, half-float render textures and a
 * two-pass material are available. OnRenderImage downsamples the frame, runs a horizontal and then
 * a vertical blur with shader pass 0, and composites with pass 1 using the focal settings.
 */
using System;
using UnityEngine;

[RequireComponent (typeof(Camera))]
[AddComponentMenu ("Image Effects/Depth Of Field")]
[ExecuteInEditMode]
public class DepthOfField : MonoBehaviour {

	public Shader shader;
	protected Material material;
	
	public float focalDistance;
	public float focalRange;
	public float skyDistance;

	protected bool isSupported;
	protected bool isOpenGL;
	
	public int  downsampling = 4;
	public int  blur = 4;
		
	private void CreateMaterial () {
		if (null == material && shader && shader.isSupported) {
			material = new Material (shader);
			material.hideFlags = HideFlags.HideAndDontSave;
		}
	}
	
	private void Start () {
		
		shader = Shader.Find("Hidden/DOF");
		
		if(!SystemInfo.supportsImageEffects || !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf))
		{	
			isSupported = false;
			enabled  = false;
		}
		else
		{	
			CreateMaterial ();			
			if(null == material) {
				isSupported = false;
				enabled = false;
			}
			else
			{	
				// Exactly two passes are expected, because pass 0 is the blur and pass 1 is the
				// composite.
				if(material.passCount!=2) {
					isSupported = false;
					enabled = false;
				}
				else {					
					camera.depthTextureMode = DepthTextureMode.Depth;
					isSupported = true;
					isOpenGL = SystemInfo.graphicsDeviceVersion.StartsWith("OpenGL");
				}
			}
		}
	}

	private void OnRenderImage (RenderTexture source, RenderTexture destination) {
			
		if(!isSupported || !shader.isSupported) {
			enabled = false;
			return;
		}
		
		CreateMaterial ();
				
		// Clamping keeps the divisor between 1 and 6. For example, downsampling 4 on a 1920x1080
		// source gives a 480x270 copy.
		downsampling = Mathf.Clamp(downsampling, 1, 6);

		RenderTexture color4 = RenderTexture.GetTemporary(source.width/downsampling, source.height/downsampling, 0);
		Graphics.Blit(source, color4);

		// A blur of 0 skips both blur passes, so the composite reads the plain downsampled copy.
		blur = Mathf.Clamp(blur, 0, 4);

		// Blur the image...

		if(blur>0)
		{
			RenderTexture color4b = RenderTexture.GetTemporary(source.width, source.height, 0);
			
			// Outside OpenGL the horizontal step is in UV units: a blur of 4 on a width of 1920
			// gives about 0.00208. OpenGL gets the pixel count and 1/downsampling instead.
			material.SetVector("_TexelOffsetScale",
				(!isOpenGL) ? new Vector4((float)blur/source.width,0,0,0) : new Vector4(blur,0,1.0f/downsampling,0)
				);
			material.SetTexture("_DOF", color4);
			Graphics.Blit(null, color4b, material, 0);		

			// The downsampled copy is freed once the first pass has read it, and color4 is later
			// pointed at the final blur.
			RenderTexture.ReleaseTemporary(color4);

			RenderTexture color4c = RenderTexture.GetTemporary(source.width, source.height, 0);

			material.SetVector("_TexelOffsetScale",
				(!isOpenGL) ? new Vector4(0,(float)blur/source.height,0,0) : new Vector4(0,blur,1.0f,0)			
				);
			material.SetTexture("_DOF", color4b);
			// The vertical pass reads the horizontal result through _DOF.
			Graphics.Blit(source, color4c, material, 0);		

			RenderTexture.ReleaseTemporary(color4b);

			color4 = color4c;
		}

		material.SetTexture("_DOF", color4);
		material.SetFloat("_FocalDistance", focalDistance);
		material.SetFloat("_FocalRange", focalRange);
		material.SetFloat("_SkyDistance", skyDistance);

		Graphics.Blit(source, destination, material, 1);

		// This releases either the plain downsampled copy or color4c, whichever the composite
		// used.
		RenderTexture.ReleaseTemporary(color4);
	}
}
