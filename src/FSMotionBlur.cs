/*
 * Full-screen motion blur that builds a per-pixel velocity texture and then blurs the frame along
 * it. Camera motion comes from the current view compared with prevView, which FixedUpdate
 * refreshes. Moving meshes registered with AddDynamicMesh are drawn into the same texture with
 * their current and previous transforms. The registered meshes are cleared after each render, so
 * callers must add them again every frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Image Effects/Fullscreen Motion Blur")]
[RequireComponent(typeof(Camera))]
public class FSMotionBlur : MonoBehaviour {

	public Shader  shader;
	public Shader  meshShader;
	
	public int     quality = 0;
	public float   velocityMultiplier = 0.025f;

	protected Material material;
	protected Material meshMaterial;

	/// <summary>
	/// Each pair is the object whose previous transform is read and the mesh drawn for it. The list
	/// only lives until the next OnRenderImage.
	/// </summary>
	protected List<KeyValuePair<MovableLevelObject,Mesh>> meshes = new List<KeyValuePair<MovableLevelObject,Mesh>>();

	protected bool isSupported;
	protected bool isOpenGL;

	protected Matrix4x4 prevView;
		
	private void CreateMaterial () {
		if (null == material && shader && shader.isSupported && meshShader && meshShader.isSupported) {
			material = new Material (shader);
			material.hideFlags = HideFlags.HideAndDontSave;

			meshMaterial = new Material (meshShader);
			meshMaterial.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	public void AddDynamicMesh(MovableLevelObject _obj, Mesh _mesh)
	{
		meshes.Add(new KeyValuePair<MovableLevelObject, Mesh>(_obj, _mesh));
	}

	private void Start () {
		
		shader = Shader.Find("Hidden/FSMB");
		meshShader = Shader.Find("Hidden/MeshMotionBlur");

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
				camera.depthTextureMode = DepthTextureMode.Depth;
				isSupported = true;
				isOpenGL = SystemInfo.graphicsDeviceVersion.StartsWith("OpenGL");

				// Starting prevView at the current view means the first frame shows no camera
				// motion.
				prevView = camera.worldToCameraMatrix;
			}
		}
	}

	private void FixedUpdate()
	{
		// prevView holds the view from the latest physics step, and the velocity pass compares the
		// rendered view against it.
		prevView = camera.worldToCameraMatrix;
	}

	private void UpdateParams()
	{
		Matrix4x4 projection = camera.projectionMatrix;
		material.SetMatrix("_InvView", camera.cameraToWorldMatrix);
		material.SetMatrix("_PrevViewProj", projection * prevView);
		// Stores the reciprocal projection scales. A 60° vertical field of view gives m11 of about
		// 1.732, stored as about 0.577.
		material.SetVector("_Projection", new Vector4(1 / projection.m00, 1 / projection.m11,1,1));
	}

	private void OnRenderImage (RenderTexture source, RenderTexture destination) {
		if(!isSupported || !shader.isSupported) {
			enabled = false;
			return;
		}

		CreateMaterial ();

		UpdateParams();
		
		// Velocity target at full size with a 16-bit depth buffer for the mesh draws below.
		RenderTexture tex = RenderTexture.GetTemporary(source.width, source.height, 16);

		// The last shader pass fills tex, which is bound later as _Velocities.
		Graphics.Blit (source, tex, material, material.passCount-1);

		{
			// The camera's rendering path and target are saved here and restored after the mesh
			// draws are sent into tex.
			RenderingPath oldRP = Camera.current.renderingPath;
			RenderTexture oldRT = Camera.current.targetTexture;

			Camera.current.renderingPath = RenderingPath.VertexLit;
			Camera.current.targetTexture = tex;

			if(meshMaterial.SetPass(0)) {
				Matrix4x4 proj = camera.projectionMatrix;
				Matrix4x4 view = camera.worldToCameraMatrix;

				foreach(KeyValuePair<MovableLevelObject, Mesh> kp in meshes)
				{
					meshMaterial.SetMatrix("_WVP", proj * (view * kp.Key.transform.localToWorldMatrix) );
					// Each mesh gets both its current and previous world-view-projection, using
					// the object's PrevLocalToWorld and prevView.
					meshMaterial.SetMatrix("_PrevWVP", proj * (prevView * kp.Key.PrevLocalToWorld) );
					Graphics.DrawMeshNow(kp.Value, Matrix4x4.identity);
				}
			}

			// The list is cleared even when SetPass fails, so stale registrations never carry
			// over.
			meshes.Clear();

			Camera.current.targetTexture = oldRT;
			Camera.current.renderingPath = oldRP;

		}
				
		// Passes 0 through passCount-2 are blur qualities because the last pass is kept for
		// velocities. With 4 passes, quality is limited to 0 to 2.
		quality = Mathf.Clamp(quality, 0, material.passCount-2);
		
		material.SetTexture("_Velocities", tex);
		material.SetVector("_TexelOffsetScale",
		                   (!isOpenGL) ? new Vector4(1,-1,1,velocityMultiplier):new Vector4(1,-1,1, velocityMultiplier)
		                   );

		Graphics.Blit(source, destination, material, quality);

		RenderTexture.ReleaseTemporary (tex);
	}
}
