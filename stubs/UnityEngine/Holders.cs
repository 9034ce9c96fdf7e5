// Stand-ins for Unity's rendering, audio, physics and animation types (Unity engine, not rebuilt):
// plain holders that keep the values set on them and draw, play or collide nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Unity rendering, audio, physics and animation classes kept as holders: most calls that would
	/// draw, play, cast or simulate do nothing or return a fixed value. Only a few keep state:
	/// textures hold a pixel array, materials and Shader globals a name-to-value dictionary,
	/// Animation a list of states and a playing-until time read from Time.time, and AudioSource a
	/// playing flag.
	/// </summary>
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, PVRTC_RGBA4 = 33 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }
	public enum LightType { Spot, Directional, Point, Area }
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum AnimationBlendMode { Blend, Additive }
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public enum ForceMode { Force, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] _pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width; this.height = height; this.format = format;
			_pixels = new Color[Math.Max(0, width * height)];
		}
		internal Texture2D() : this(2, 2) { }
		/// <summary>
		/// Out-of-range coordinates are clamped whatever wrapMode is set, and an empty texture
		/// gives Color.clear; Unity clamps or repeats them by the wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return _pixels.Length == 0 ? Color.clear : _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
		public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
		public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
		public Color32[] GetPixels32() { return _pixels.Select(c => (Color32)c).ToArray(); }
		public void SetPixels32(Color32[] colors) { _pixels = colors.Select(c => (Color)c).ToArray(); }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public bool Resize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; return true; }
		/// <summary>
		/// Only checks that data is non-empty, leaving size and pixels as they were; Unity decodes
		/// the image into the texture and resizes it.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
		/// <summary>
		/// Gives an empty array; Unity returns the texture encoded as PNG bytes.
		/// </summary>
		public byte[] EncodeToPNG() { return new byte[0]; }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Compress(bool highQuality) { }
		/// <summary>No graphics device here: a texture has no native counterpart.</summary>
		public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
	}

	public class RenderTexture : Texture
	{
		public RenderTextureFormat format { get; set; }
		public int depth { get; set; }
		public static RenderTexture active { get; set; }
		public bool useMipMap { get; set; }
		public bool isPowerOfTwo { get; set; }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
		internal RenderTexture() : this(2, 2, 0) { }
		public bool Create() { return true; }
		public void Release() { }
		public bool IsCreated() { return true; }
		public void DiscardContents() { }
		/// <summary>
		/// Each call builds a new texture, and ReleaseTemporary keeps none; Unity hands them out
		/// from a reusable pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) { return new RenderTexture(width, height, depthBuffer, format); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, object> Globals = new Dictionary<string, object>();
		static readonly HashSet<string> Keywords = new HashSet<string>();
		/// <summary>
		/// Always gives a new shader under that name; Unity returns null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public bool isSupported { get { return true; } }
		public int maximumLOD { get; set; }
		public static void SetGlobalFloat(string propertyName, float value) { Globals[propertyName] = value; }
		public static void SetGlobalVector(string propertyName, Vector4 value) { Globals[propertyName] = value; }
		public static void SetGlobalColor(string propertyName, Color value) { Globals[propertyName] = value; }
		public static void SetGlobalTexture(string propertyName, Texture value) { Globals[propertyName] = value; }
		public static void SetGlobalMatrix(string propertyName, Matrix4x4 value) { Globals[propertyName] = value; }
		public static void EnableKeyword(string keyword) { Keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { Keywords.Remove(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return Keywords.Contains(keyword); }
		public static void WarmupAllShaders() { }
		/// <summary>
		/// The string's hash code, not the id Unity assigns to each property name.
		/// </summary>
		public static int PropertyToID(string name) { return name.GetHashCode(); }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source?.shader; if (source != null) { foreach (var p in source._values) _values[p.Key] = p.Value; name = source.name; } }
		public Material(string contents) { }
		internal Material() { }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public int renderQueue { get; set; }
		public int passCount { get { return 1; } }
		T Get<T>(string n) { object v; return _values.TryGetValue(n, out v) && v is T ? (T)v : default(T); }
		public void SetColor(string propertyName, Color c) { _values[propertyName] = c; }
		public Color GetColor(string propertyName) { object v; return _values.TryGetValue(propertyName, out v) ? (Color)v : Color.white; }
		public void SetFloat(string propertyName, float value) { _values[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get<float>(propertyName); }
		public void SetInt(string propertyName, int value) { _values[propertyName] = (float)value; }
		public void SetVector(string propertyName, Vector4 v) { _values[propertyName] = v; }
		public Vector4 GetVector(string propertyName) { return Get<Vector4>(propertyName); }
		public void SetTexture(string propertyName, Texture t) { _values[propertyName] = t; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName); }
		public void SetMatrix(string propertyName, Matrix4x4 m) { _values[propertyName] = m; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { _values[propertyName + "_ST_offset"] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { _values[propertyName + "_ST_scale"] = scale; }
		/// <summary>
		/// True only for names set on this material; Unity answers from the properties the shader
		/// declares.
		/// </summary>
		public bool HasProperty(string propertyName) { return _values.ContainsKey(propertyName); }
		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }
		public bool SetPass(int pass) { return true; }
		public void CopyPropertiesFromMaterial(Material mat) { foreach (var p in mat._values) _values[p.Key] = p.Value; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount { get; set; } = 1;
		/// <summary>
		/// Keeps normals, uv2 and colors32; Unity's Clear drops all vertex data.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals() { }
		public void MarkDynamic() { }
		public int[] GetTriangles(int submesh) { return triangles; }
		public void SetTriangles(int[] t, int submesh) { triangles = t; }
	}

	public class Font : Object
	{
		public Material material { get; set; }
	}

	public class Sprite : Object { }

	public class Renderer : Component
	{
		Material[] _materials = new Material[0];
		public bool enabled { get; set; } = true;
		public Material material
		{
			// Gives the same instance as sharedMaterial; Unity's getter first makes a copy of the
			// shared material for this renderer.
			get { if (_materials.Length == 0) _materials = new[] { new Material() }; return _materials[0]; }
			set { if (_materials.Length == 0) _materials = new[] { value }; else _materials[0] = value; }
		}
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] materials { get { return _materials; } set { _materials = value ?? new Material[0]; } }
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
		/// <summary>
		/// A zero-size box at the transform's position; Unity gives the world bounds of what the
		/// renderer draws.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; }
		public int lightmapIndex { get; set; }
		public bool useLightProbes { get; set; }
		/// <summary>Where the renderer samples light probes (nothing is lit here).</summary>
		public Transform lightProbeAnchor { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public bool updateWhenOffscreen { get; set; }
		public Bounds localBounds { get; set; }
		public Transform rootBone { get; set; }
	}
	public class LineRenderer : Renderer
	{
		readonly List<Vector3> _positions = new List<Vector3>();
		public bool useWorldSpace { get; set; } = true;
		public void SetVertexCount(int count) { while (_positions.Count < count) _positions.Add(Vector3.zero); if (_positions.Count > count) _positions.RemoveRange(count, _positions.Count - count); }
		public void SetPosition(int index, Vector3 position) { SetVertexCount(Math.Max(_positions.Count, index + 1)); _positions[index] = position; }
		public void SetWidth(float start, float end) { }
		public void SetColors(Color start, Color end) { }
	}
	public class TrailRenderer : Renderer
	{
		public float time { get; set; }
		public float startWidth { get; set; }
		public float endWidth { get; set; }
	}
	public class ParticleRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; } = new Mesh();
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Camera : Behaviour
	{
		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); } }
		/// <summary>
		/// Returns main; Unity gives the camera rendering at that moment.
		/// </summary>
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }
		public float fieldOfView { get; set; } = 60f;
		/// <summary>Unity 4's name for fieldOfView.</summary>
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public bool useOcclusionCulling { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		/// <summary>
		/// Read-only here and always Screen.width over Screen.height; Unity also lets a script set
		/// it.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		/// <summary>
		/// The setter ignores the value; Unity's setter moves the camera's rect.
		/// </summary>
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } set { } }
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		public Matrix4x4 worldToCameraMatrix { get { return transform.worldToLocalMatrix; } }
		public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
		public Matrix4x4 cameraToWorldMatrix { get { return transform.localToWorldMatrix; } }
		public void Render() { }
		public void ResetAspect() { }
		public void CopyFrom(Camera other) { fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize; cullingMask = other.cullingMask; }
		public void SetReplacementShader(Shader shader, string replacementTag) { }
		public void ResetReplacementShader() { }
		public void RenderWithShader(Shader shader, string replacementTag) { }

		/// <summary>An orthographic projection through the camera's position and rotation (its scale, as in Unity, plays no part; perspective treated the same).</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			var h = orthographic ? orthographicSize : Mathf.Max(0.0001f, local.z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			var h = orthographic ? orthographicSize : Mathf.Max(0.0001f, p.z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return transform.position + transform.rotation * new Vector3((p.x - 0.5f) * 2f * h * aspect, (p.y - 0.5f) * 2f * h, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
		/// <summary>
		/// The ray always points along transform.forward; in Unity a perspective camera's ray runs
		/// from the camera through that screen point.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 p) { var a = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)); return new Ray(a, transform.forward); }
		public Ray ViewportPointToRay(Vector3 p) { var a = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)); return new Ray(a, transform.forward); }
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public int cullingMask { get; set; } = -1;
	}

	/// <summary>Baked light probes: their positions and 27 spherical-harmonics coefficients (9 per colour) each.</summary>
	public class LightProbes : Object
	{
		public Vector3[] positions { get; set; } = new Vector3[0];
		public float[] coefficients { get; set; } = new float[0];
		public int count { get { return positions.Length; } }

		/// <summary>Gives the coefficients of the probe nearest to the position (no tetrahedral blending here).</summary>
		public void GetInterpolatedLightProbe(Vector3 position, Renderer renderer, float[] coefficients)
		{
			if (count == 0)
				return;
			var nearest = 0;
			for (int i = 1; i < count; i++)
				if ((positions[i] - position).sqrMagnitude < (positions[nearest] - position).sqrMagnitude)
					nearest = i;
			Array.Copy(this.coefficients, nearest * 27, coefficients, 0, Math.Min(27, coefficients.Length));
		}
	}

	public static class LightmapSettings
	{
		public static LightProbes lightProbes { get; set; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
	}

	public static class QualitySettings
	{
		public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int masterTextureLimit { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; }
		public static int pixelLightCount { get; set; }
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; }
		static int _level = 3;
		public static int GetQualityLevel() { return _level; }
		public static void SetQualityLevel(int index) { _level = index; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = index; }
	}
	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

	public class GL
	{
		public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1;
		public static void PushMatrix() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex3(float x, float y, float z) { }
		public static void TexCoord2(float x, float y) { }
		public static void LoadProjectionMatrix(Matrix4x4 mat) { }
		/// <summary>The projection as the graphics device takes it: here the same matrix.</summary>
		public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) { return proj; }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}

	// ---- audio ----
	public class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int frequency { get; set; } = 44100;
		public int channels { get; set; } = 1;
		public bool isReadyToPlay { get { return true; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerVolume { get; set; }
		public float time { get; set; }
		public int timeSamples { get; set; }
		public float pan { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float panLevel { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public int priority { get; set; } = 128;
		public bool bypassEffects { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }
		/// <summary>Nothing is heard: a clip "plays" until stopped, and isPlaying tells so.</summary>
		public bool isPlaying { get; private set; }
		/// <summary>Says on the console which clip plays on which object.</summary>
		public void Play()
		{
			isPlaying = clip != null;
			if (isPlaying) System.Console.WriteLine("[audio] " + gameObject.name + " plays " + clip.name);
		}
		/// <summary>
		/// The delay is ignored and the clip starts at once; Unity waits the delay first.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip c, Vector3 position) { PlayClipAtPoint(c, position, 1f); }
		public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { System.Console.WriteLine("[audio] plays " + c.name + " at " + position); }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	// ---- physics ----
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		/// <summary>
		/// Looks only on this object; Unity also finds a Rigidbody on a parent.
		/// </summary>
		public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
		/// <summary>
		/// Always misses; Unity tests the ray against this collider.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
	}
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
	}
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public void AddForce(Vector3 force) { }
		public void AddForce(Vector3 force, ForceMode mode) { }
		/// <summary>
		/// Moves the transform at once; Unity moves the body in the next physics step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public bool IsSleeping() { return _sleeping; }
		public void Sleep() { _sleeping = true; }
		public void WakeUp() { _sleeping = false; }
		bool _sleeping;
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		/// <summary>
		/// These casts and OverlapSphere always find nothing; Unity tests against the scene's
		/// colliders.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { return false; }
		public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return new RaycastHit[0]; }
		public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }
	}

	// ---- animation ----
	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 30f;
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
		public float normalizedSpeed { get; set; } = 1f;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public void AddMixingTransform(Transform mix) { }
		public void AddMixingTransform(Transform mix, bool recursive) { }
	}

	/// <summary>Keeps its clips and which one plays; a clip plays for its length in frames' time.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> _states = new List<AnimationState>();
		float _playingUntil = -1f;
		string _playing;
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool animatePhysics { get; set; }
		public AnimationState this[string name] { get { return _states.FirstOrDefault(s => s.name == name); } }
		public int GetClipCount() { return _states.Count; }
		public IEnumerator GetEnumerator() { return _states.ToList().GetEnumerator(); }
		public void AddClip(AnimationClip c, string newName)
		{
			if (this[newName] == null) _states.Add(new AnimationState { name = newName, clip = c, wrapMode = c != null ? c.wrapMode : WrapMode.Default });
		}
		public void RemoveClip(string clipName) { _states.RemoveAll(s => s.name == clipName); }
		public AnimationClip GetClip(string name) { return this[name]?.clip; }
		public bool isPlaying { get { return _playing != null && (this[_playing]?.wrapMode == WrapMode.Loop || Time.time < _playingUntil); } }
		public bool IsPlaying(string name) { return _playing == name && isPlaying; }
		public bool Play() { return clip != null ? Play(clip.name) : _states.Count > 0 && Play(_states[0].name); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		/// <summary>
		/// The mode is ignored and other states stay enabled; in Unity StopAll stops every other
		/// animation and StopSameLayer those on the same layer.
		/// </summary>
		public bool Play(string animation, PlayMode mode)
		{
			var s = this[animation];
			if (s == null) return false;
			_playing = animation;
			s.enabled = true;
			s.time = 0;
			_playingUntil = Time.time + s.length / Mathf.Max(0.0001f, Mathf.Abs(s.speed));
			return true;
		}
		/// <summary>
		/// These and the queued variants start the clip at once; Unity fades over fadeLength or
		/// waits for others to finish.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { Play(animation); return this[animation]; }
		public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { Play(animation); return this[animation]; }
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { }
		public void Stop() { _playing = null; }
		public void Stop(string name) { if (_playing == name) _playing = null; }
		public void Sample() { }
		public void Rewind() { }
		public void Rewind(string name) { }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> _params = new Dictionary<string, object>();
		public float speed { get; set; } = 1f;
		/// <summary>
		/// Stays stored as true; Unity clears a trigger once a transition uses it.
		/// </summary>
		public void SetTrigger(string name) { _params[name] = true; }
		public void SetBool(string name, bool value) { _params[name] = value; }
		public bool GetBool(string name) { object v; return _params.TryGetValue(name, out v) && (bool)v; }
		public void SetFloat(string name, float value) { _params[name] = value; }
		public void SetInteger(string name, int value) { _params[name] = value; }
		public void Play(string stateName) { }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool isStopped { get { return !isPlaying; } }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; }
		public float duration { get; set; } = 1f;
		public float startDelay { get; set; }
		public float startSpeed { get; set; }
		public float startSize { get; set; }
		public float startLifetime { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float emissionRate { get; set; }
		public bool enableEmission { get; set; } = true;
		public float playbackSpeed { get; set; } = 1f;
		public int particleCount { get { return 0; } }
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Stop(bool withChildren) { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Emit(int count) { }
		public void Simulate(float t) { }
		public bool IsAlive() { return isPlaying; }
		public bool IsAlive(bool withChildren) { return isPlaying; }
	}

	public class ParticleAnimator : Component
	{
		public bool autodestruct { get; set; }
	}

	public class ParticleEmitter : Component
	{
		public bool emit { get; set; }
		public bool enabled { get; set; } = true;
		public float minSize { get; set; }
		public float maxSize { get; set; }
		public float minEnergy { get; set; }
		public float maxEnergy { get; set; }
		public float minEmission { get; set; }
		public float maxEmission { get; set; }
		public int particleCount { get { return 0; } }
		public void Emit() { }
		public void Emit(int count) { }
		public void ClearParticles() { }
	}

	// ---- editor attributes ----
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { }
	}
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
