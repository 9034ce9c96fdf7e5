/*
 * Draws shadows for battle objects in one of two modes, chosen by ShadowsType. In shadow-map mode,
 * a child orthographic camera renders the registered casters into a render texture, and shaders
 * sample it through global matrices. In plane mode, the child camera redraws geometry flattened
 * onto a plane by a projection matrix. The camera is built once, when either content-loaded
 * command first arrives, and OnPreRender does nothing until then. AddCaster and RemoveCaster keep
 * a shader keyword that matches the caster count, capped at four.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarx;
using Evolution.Protocols.Battle;

public class ShadowsManager: MonoBehaviour
{
	public enum ShadowType
	{
		ShadowMap,
		ShadowPlane
	}
	public enum TextureSize
	{
		Size128x128 = 128,
		Size256x256 = 256,
		Size512x512 = 512,
		Size1024x1024 = 1024
	}
	
	/// <summary>
	/// Formatted with a count from 0 to MAX_CASTERS_COUNT to name the keyword that tells shaders
	/// how many casters are active.
	/// </summary>
	const string SHADER_WORD_FORMAT = "SHADOW_{0}";
	/// <summary>
	/// Caps how many casters get a matrix and count towards the bounds each frame; extra casters
	/// stay registered but are ignored.
	/// </summary>
	public const int MAX_CASTERS_COUNT = 4;

	public ShadowType ShadowsType = ShadowType.ShadowMap;
	public Shader ShadowMapShader;
	public Shader PlaneShadowShader;
	public Shader PlaneShadowPostShader;
	public TextureSize RenderTextureSize;
	public RenderTextureFormat RenderTextureFormat = RenderTextureFormat.ARGB32;
	public RenderTexture RenderTexture {get;private set;}
	public Transform ShadowPlane;
	public Color ShadowColor;
	public float CullDistance = 20f;
	public float ShadowBias = 0.01f;

	CompositeDisposable _subscriptions;
	Camera _shadowCamera;
	List<ShadowCaster> _casters;
	ShadowType _prevType;
	Material _planePostMat;
	/// <summary>
	/// Set when InitCamera finishes, so a second command does not build a second camera.
	/// </summary>
	bool _isInitialized;

	/// <summary>
	/// Singleton assigned in Start and cleared in OnDestroy.
	/// </summary>
	public static ShadowsManager I { get; private set; }

	/// <summary>
	/// Only subscribes here; the shadow camera is built later in InitCamera, when either load
	/// command arrives, and the subscriptions are kept so OnDestroy can dispose them.
	/// </summary>
	void Start()
	{
		I = this;
		_casters = new List<ShadowCaster> ();
		_subscriptions = new CompositeDisposable ();
		_subscriptions.Add (CommandsStreams.Main.Subscribe<Evolution.Protocols.Battle.LoadContent> (OnLoadContent));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerInfoViewerContentLoaded>(OnPlayerInfoViewerContentLoaded));

	}

	void OnPlayerInfoViewerContentLoaded(PlayerInfoViewerContentLoaded obj)
	{
		InitCamera();
	}

	void OnLoadContent (Evolution.Protocols.Battle.LoadContent obj)
	{
		InitCamera();
	}

	void InitCamera()
	{
		if (_isInitialized)
			return;

		var camGo = new GameObject ("ShadowCamera", typeof(Camera), typeof(ShadowCameraHelper));
		_shadowCamera = camGo.camera;
		_shadowCamera.transform.parent = transform;
		_shadowCamera.transform.position = Vector3.zero;
		_shadowCamera.transform.rotation = Quaternion.identity;
		_shadowCamera.transform.localScale = Vector3.one;
		
		var camera = CameraController.I.SingleCamera;

		switch (ShadowsType) {
			case ShadowType.ShadowMap:
				// Square texture whose side is the enum value, so Size512x512 gives 512 by 512,
				// with a 32-bit depth buffer.
				RenderTexture = new RenderTexture((int)RenderTextureSize, (int)RenderTextureSize, 32, RenderTextureFormat);
				RenderTexture.filterMode = FilterMode.Bilinear;
				
				_shadowCamera.orthographic = true;
				_shadowCamera.targetTexture = RenderTexture;
				// A depth one below the main camera makes this camera render first, so the shadow
				// map is filled before the scene is drawn; with no main camera it uses -1.
				_shadowCamera.depth = camera != null ? camera.depth - 1 : -1;
				_shadowCamera.clearFlags = CameraClearFlags.Color;
				// Clears to transparent black, so texels that no caster covers read as zero.
				_shadowCamera.backgroundColor = new Color(0,0,0,0);
				_shadowCamera.useOcclusionCulling = false;
				_shadowCamera.farClipPlane = CullDistance;
				// Only objects whose shaders carry a ShadowCaster tag are drawn, each with the
				// subshader of ShadowMapShader whose tag value matches.
				_shadowCamera.SetReplacementShader(ShadowMapShader, "ShadowCaster");
				break;
			case ShadowType.ShadowPlane:
				// Renders after the main camera (its depth plus 0.5) and without clearing, so the
				// flattened geometry is drawn on top of the finished scene.
				_shadowCamera.depth = camera != null ? camera.depth + 0.5f : 0.5f;
				_shadowCamera.clearFlags = CameraClearFlags.Nothing;
				_shadowCamera.SetReplacementShader(PlaneShadowShader, "ShadowCaster");
				// Only objects on the Default layer are redrawn as shadows.
				_shadowCamera.cullingMask = 1 << LayerMask.NameToLayer ("Default");
				
				_planePostMat = new Material(PlaneShadowPostShader);
				
				// With no plane assigned, shadows fall on a horizontal plane through the world
				// origin.
				if(ShadowPlane == null)
				{
					ShadowPlane = new GameObject("ShadowPlane").transform;
					ShadowPlane.position = Vector3.zero;
					ShadowPlane.rotation = Quaternion.identity;
				}

				break;
		}
		_isInitialized = true;
	}

	void OnDestroy()
	{
		I = null;
		_subscriptions.Dispose();
	}

	internal void OnPreRender()
	{
		if (!_isInitialized)
			return;

		// The light component on the manager's own GameObject aims the shadow camera; in plane
		// mode this rotation is then replaced by the main camera's rotation, when there is a main
		// camera.
		_shadowCamera.transform.rotation = this.light.transform.rotation;

		// Only the first four registered casters are used, in the order they were added.
		int count = Mathf.Min(_casters.Count, MAX_CASTERS_COUNT);
		switch (ShadowsType) {
			case ShadowType.ShadowMap:	
				for (var i = 0; i < count; i++) {
					var caster = _casters[i];
					caster.UpdateShadowMapParams(_shadowCamera, i);
					// Caster i publishes its transposed view-projection under GetKey(i), so the
					// shaders read _shadow0 to _shadow3.
					Shader.SetGlobalMatrix(GetKey(i), caster.ViewProj.transpose);
				}
				break;
				
			case ShadowType.ShadowPlane:	
				// The shadow camera copies the main camera's pose and projection, so the flattened
				// geometry lines up with the scene it is drawn over.
				var camera = CameraController.I.SingleCamera;
				if(camera != null)
				{
					_shadowCamera.transform.position = camera.transform.position;
					_shadowCamera.transform.rotation = camera.transform.rotation;
					_shadowCamera.fieldOfView = camera.fieldOfView;
					_shadowCamera.farClipPlane = camera.farClipPlane;
					_shadowCamera.nearClipPlane = camera.nearClipPlane;
					_shadowCamera.orthographic = camera.orthographic;
					_shadowCamera.orthographicSize = camera.orthographicSize;
				}

				// The planar projection and the view matrices are set as separate globals for the
				// replacement shaders, together with the plane normal, the colour and the bias.
				Matrix4x4 m = CreateShadowMatrix(light, ShadowPlane);
				Shader.SetGlobalMatrix ("_projectionMatrix", m);
				Shader.SetGlobalMatrix ("_viewInv", _shadowCamera.cameraToWorldMatrix);
				Shader.SetGlobalMatrix ("_view", _shadowCamera.worldToCameraMatrix);

				Shader.SetGlobalVector ("_planeNormal", ShadowPlane.up);
				Shader.SetGlobalColor ("_shadowColor", ShadowColor);
				Shader.SetGlobalFloat ("_shadowBias", ShadowBias);
				
				if(CameraController.I != null)
				{
					// Drawing into the main camera's target texture and viewport rect puts the
					// shadows in the same buffer region as the scene.
					this._shadowCamera.targetTexture = CameraController.I.SingleCamera.targetTexture;
					this._shadowCamera.rect = CameraController.I.SingleCamera.rect;
				}

				break;
		}
	}

	/// <summary>
	/// Maps a caster index to its global matrix name; any index outside 0 to 4 falls back to
	/// _shadow0.
	/// </summary>
	string GetKey(int i)
	{
		switch (i)
		{
		case 0:
			return "_shadow0";
		case 1:
			return "_shadow1";
		case 2:
			return "_shadow2";
		case 3:
			return "_shadow3";
		case 4:
			return "_shadow4";
		default:
			return "_shadow0";
		}
	}
	
	/// <summary>
	/// Duplicates are ignored, so the keyword is refreshed only when the list grows.
	/// </summary>
	public void AddCaster(ShadowCaster caster)
	{
		if (!this._casters.Contains (caster)) {
			this._casters.Add (caster);
			SetShaderKeywordToCatersCount();
		}
	}
	
	/// <summary>
	/// Returns false when the caster was not registered, and then leaves the keyword as it is.
	/// </summary>
	public bool RemoveCaster(ShadowCaster caster)
	{
		bool removed = this._casters.Remove (caster);
		if (removed)
			SetShaderKeywordToCatersCount();
		return removed;
	}
	
	internal void OnPostRender()
	{
		switch (ShadowsType) {
			case ShadowType.ShadowMap:
				Shader.SetGlobalTexture ("_shadowMap", RenderTexture);
				// A default Bounds is centred on the origin with zero size, so the union always
				// contains the world origin as well as the bounds of the first four casters.
				Bounds bounds = new Bounds();
				int count = Mathf.Min(_casters.Count, MAX_CASTERS_COUNT);
				for(int i = 0; i < count; i++)
                {
                    ShadowCaster caster = _casters[i];
                    bounds.Encapsulate(caster.Bounds);
                }

                ShadowCaster.CalculateCameraMatrices(bounds, _shadowCamera, true);

				break;
			case ShadowType.ShadowPlane:
				// Converts the shadow camera's projection to the GPU's convention for
				// immediate-mode drawing; each pass of the post material then draws the same quad.
				var projMatrix = GL.GetGPUProjectionMatrix(_shadowCamera.projectionMatrix, false);
				GL.PushMatrix();
				GL.LoadProjectionMatrix(projMatrix);
				for(int i = 0; i < _planePostMat.passCount; i++)
				{
					_planePostMat.SetPass(i);
					DrawQuad(false);
				}
				GL.PopMatrix();
				break;
		}
	}
	
	/// <summary>
	/// Draws one quad whose corners are (±1, ±1, 1) in the shadow camera's local space, moved to
	/// world space by TransformPoint; invertY only changes the v coordinate the vertices receive, 1
	/// when true and 0 when false.
	/// </summary>
	public void DrawQuad(bool invertY)
	{
		GL.Begin(GL.QUADS);

		float top;
		float bottom;
		
		if(invertY)
		{
			top = 1;
			bottom = 0;
		}
		else
		{
			top = 0;
			bottom = 1;
		}
		
		var v = new Vector3(-1, -1, 1);
		v = _shadowCamera.transform.TransformPoint(v);
		GL.TexCoord2(0f, top);		
		GL.Vertex3(v.x, v.y, v.z);

		v = new Vector3(-1, 1, 1);
		v = _shadowCamera.transform.TransformPoint(v);
		GL.TexCoord2(0f, top);
		GL.Vertex3(v.x, v.y, v.z);

		v = new Vector3(1, 1, 1);
		v = _shadowCamera.transform.TransformPoint(v);
		GL.TexCoord2(0f, top);
		GL.Vertex3(v.x, v.y, v.z);
		
		v = new Vector3(1, -1, 1);
		v = _shadowCamera.transform.TransformPoint(v);
		GL.TexCoord2(0f, top);
		GL.Vertex3(v.x, v.y, v.z);	
		GL.End();
	}

	/// <summary>
	/// Disables SHADOW_0 through SHADOW_4 (five keywords, since the loop includes
	/// MAX_CASTERS_COUNT) and then enables the one for the clamped count. For example, six casters
	/// enable SHADOW_4 and no casters enable SHADOW_0, and exactly one keyword is left on.
	/// </summary>
	private void SetShaderKeywordToCatersCount() {	
		for (int i = 0; i <= MAX_CASTERS_COUNT; i++) {
			Shader.DisableKeyword (String.Format (SHADER_WORD_FORMAT, i));
		}
		Shader.EnableKeyword (String.Format (SHADER_WORD_FORMAT, Mathf.Min(_casters.Count, MAX_CASTERS_COUNT)));
	}

	/// <summary>
	/// Builds a matrix that projects world points along light rays onto the plane through
	/// plane.position, using nVector, the negated plane.up, as its normal; light types other than
	/// point, spot and directional get the zero matrix.
	/// </summary>
	public static Matrix4x4 CreateShadowMatrix(Light light, Transform plane)
	{
		Matrix4x4 lightProjM = Matrix4x4.zero;
		
		switch (light.type)
		{
			// For a point light, row 3 holds nVector, so w differs per point and the perspective
			// divide slides each point along its ray from the light position onto the plane.
			case LightType.Point:
				Vector3 lightPosition = light.transform.position;
				Vector3 nVector = -plane.up;
				Vector3 pos = plane.position;
				
				float dn = Vector3.Dot(lightPosition, nVector);
				float d = Vector3.Dot(pos, nVector) - dn;
				lightProjM[0, 0] = lightPosition.x * nVector.x + d;
				lightProjM[1, 0] = lightPosition.y * nVector.x;
				lightProjM[2, 0] = lightPosition.z * nVector.x;
				lightProjM[3, 0] = nVector.x;
				lightProjM[0, 1] = lightPosition.x * nVector.y;
				lightProjM[1, 1] = lightPosition.y * nVector.y + d;
				lightProjM[2, 1] = lightPosition.z * nVector.y;
				lightProjM[3, 1] = nVector.y;
				lightProjM[0, 2] = lightPosition.x * nVector.z;
				lightProjM[1, 2] = lightPosition.y * nVector.z;
				lightProjM[2, 2] = lightPosition.z * nVector.z + d;
				lightProjM[3, 2] = nVector.z;
				lightProjM[0, 3] = -lightPosition.x * (d + dn);
				lightProjM[1, 3] = -lightPosition.y * (d + dn);
				lightProjM[2, 3] = -lightPosition.z * (d + dn);
				lightProjM[3, 3] = -dn;
				break;
			// Spot and directional lights both treat the light's forward vector as a parallel ray
			// direction, so w is dn for every point. Example: forward (0,-1,0) and a plane at the
			// origin with up (0,1,0) give nVector (0,-1,0), dn 1 and d 0, and the matrix maps (x,
			// y, z, 1) to (x, 0, z, 1).
			case LightType.Spot:
			case LightType.Directional:
				lightPosition = light.transform.forward;
				nVector = -plane.up;
				pos = plane.position;
				
				dn = Vector3.Dot(lightPosition, nVector);
				d = Vector3.Dot(pos, nVector);
				lightProjM[0, 0] = dn - nVector.x * lightPosition.x;
				lightProjM[1, 0] = -nVector.x * lightPosition.y;
				lightProjM[2, 0] = -nVector.x * lightPosition.z;
				lightProjM[3, 0] = 0f;
				lightProjM[0, 1] = -nVector.y * lightPosition.x;
				lightProjM[1, 1] = dn - nVector.y * lightPosition.y;
				lightProjM[2, 1] = -nVector.y * lightPosition.z;
				lightProjM[3, 1] = 0f;
				lightProjM[0, 2] = -nVector.z * lightPosition.x;
				lightProjM[1, 2] = -nVector.z * lightPosition.y;
				lightProjM[2, 2] = dn - nVector.z * lightPosition.z;
				lightProjM[3, 2] = 0f;
				lightProjM[0, 3] = d * lightPosition.x;
				lightProjM[1, 3] = d * lightPosition.y;
				lightProjM[2, 3] = d * lightPosition.z;
				lightProjM[3, 3] = dn;
				break;
		}
		return lightProjM;
	}
}
