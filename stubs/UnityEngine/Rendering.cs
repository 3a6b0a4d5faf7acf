// Stand-in for Unity's rendering, audio, animation, physics and asset types. Nothing is drawn or played: each holds
// the values the scripts set and read (a clip "plays" for its length in simulated time).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, PVRTC_RGBA4 = 33, ETC_RGB4 = 34 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Shader : Object
	{
		/// <summary>
		/// Any name, including one no shader has, gives a new Shader in this stub, whereas Unity
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public int renderQueue { get; set; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; props = new Dictionary<string, object>(source.props); }
		public Shader shader { get; set; } = new Shader { name = "Sprites/Default" };	// a material always has one
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public int renderQueue { get; set; }
		public void SetColor(string n, Color c) { if (n == "_Color") color = c; props[n] = c; }
		public Color GetColor(string n) { object v; return n == "_Color" ? color : props.TryGetValue(n, out v) ? (Color)v : Color.clear; }
		public void SetFloat(string n, float f) { props[n] = f; }
		public float GetFloat(string n) { object v; return props.TryGetValue(n, out v) ? (float)v : 0f; }
		public void SetInt(string n, int i) { props[n] = (float)i; }
		public void SetTexture(string n, Texture t) { if (n == "_MainTex") mainTexture = t; props[n] = t; }
		public Texture GetTexture(string n) { object v; return n == "_MainTex" ? mainTexture : props.TryGetValue(n, out v) ? (Texture)v : null; }
		public void SetVector(string n, Vector4 v) { props[n] = v; }
		/// <summary>
		/// Only "_MainTex" is kept and other property names are dropped, whereas Unity stores an
		/// offset for any texture property; the same holds for SetTextureScale below.
		/// </summary>
		public void SetTextureOffset(string n, Vector2 o) { if (n == "_MainTex") mainTextureOffset = o; }
		public void SetTextureScale(string n, Vector2 s) { if (n == "_MainTex") mainTextureScale = s; }
		public bool HasProperty(string n) { return n == "_Color" || n == "_MainTex" || props.ContainsKey(n); }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; } = 2;
		public virtual int height { get; set; } = 2;
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
	}

	public class Texture2D : Texture
	{
		byte[] data = new byte[0];
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		/// <summary>
		/// Each read builds a new 4x4 texture with no pixel data, whereas Unity hands back one
		/// shared white texture.
		/// </summary>
		public static Texture2D whiteTexture { get { return new Texture2D(4, 4); } }
		/// <summary>Keeps the image bytes; a PNG's size is read from its header.</summary>
		public bool LoadImage(byte[] bytes)
		{
			data = bytes ?? new byte[0];
			// Nothing is decoded: the bytes are stored as given, and only a PNG's size is read
			// from its header at offsets 16 to 23, big-endian (bytes 00 00 01 00 at 16 give width
			// 256). A JPG keeps the previous size, and any non-empty input returns true, where
			// Unity returns false for data it cannot decode.
			if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return data.Length > 0;
		}
		public void LoadRawTextureData(byte[] bytes) { data = bytes; }
		/// <summary>
		/// The stored bytes come back unconverted, so a texture loaded from a JPG "encodes" to JPG
		/// bytes; Unity encodes the current pixels.
		/// </summary>
		public byte[] EncodeToPNG() { return data; }
		public byte[] EncodeToJPG() { return data; }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		/// <summary>
		/// Pixel writes are dropped and reads give Color.clear, and GetPixels gives width*height
		/// default colours, whereas Unity returns the texture's real pixels.
		/// </summary>
		public void SetPixel(int x, int y, Color c) { }
		public Color GetPixel(int x, int y) { return Color.clear; }
		public Color[] GetPixels() { return new Color[width * height]; }
		public void SetPixels(Color[] c) { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public bool Resize(int w, int h) { width = w; height = h; return true; }
		public void Compress(bool highQuality) { }
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
		public static RenderTexture active { get; set; }
		public bool Create() { return true; }
		public void Release() { }
		public static RenderTexture GetTemporary(int w, int h, int depth) { return new RenderTexture(w, h, depth); }
		public static RenderTexture GetTemporary(int w, int h) { return new RenderTexture(w, h, 0); }
		public static void ReleaseTemporary(RenderTexture t) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>
		/// The pivot is dropped, and the overload below also drops pixelsPerUnit.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
	}

	public class Font : Object { public Material material { get; set; } = new Material(); }

	public struct Bounds
	{
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
		public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
		public bool Contains(Vector3 p) { return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z; }
		public void Encapsulate(Bounds b)
		{
			Vector3 lo = Vector3.Min(min, b.min), hi = Vector3.Max(max, b.max);
			center = (lo + hi) * 0.5f;
			extents = (hi - lo) * 0.5f;
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
	}

	public class Renderer : Component
	{
		Material mat;
		public bool enabled { get; set; } = true;
		/// <summary>
		/// material and sharedMaterial are the same object here, so a change through either affects
		/// both; Unity's material getter makes a per-renderer copy of the shared material on first
		/// use.
		/// </summary>
		public Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
		public Material sharedMaterial { get { return material; } set { mat = value; } }
		/// <summary>
		/// Only the first material is kept, so materials always reads back as a one-element array.
		/// </summary>
		public Material[] materials { get { return new[] { material }; } set { mat = value.Length > 0 ? value[0] : null; } }
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		/// <summary>
		/// This is always a unit cube at the transform's position, not the extent of what is drawn.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } public Transform[] bones { get; set; } = new Transform[0]; }
	public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; }
	public class LineRenderer : Renderer { public void SetPosition(int i, Vector3 p) { } public void SetVertexCount(int n) { } public void SetWidth(float a, float b) { } }
	public class MeshFilter : Component { public Mesh mesh { get; set; } = new Mesh(); public Mesh sharedMesh { get { return mesh; } set { mesh = value; } } }

	/// <summary>A text on screen: the console's `screen` prints the text of the active ones.</summary>
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public float characterSize { get; set; } = 1f;
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public float lineSpacing { get; set; } = 1f;
		public float offsetZ { get; set; }
		public float tabSize { get; set; }
		public bool richText { get; set; }
		public Font font { get; set; }
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// This is any active camera, and a new "Main Camera" object is created when there is none;
		/// Unity returns the first enabled camera tagged MainCamera, or null.
		/// </summary>
		public static Camera main { get { return FindObjectOfType<Camera>() ?? new GameObject("Main Camera").AddComponent<Camera>(); } }
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; } = true;
		public float fieldOfView { get; set; } = 60f;
		public float depth { get; set; }
		public float aspect { get; set; } = (float)Screen.width / Screen.height;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; }
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
		public float pixelWidth { get { return Screen.width; } }
		public float pixelHeight { get { return Screen.height; } }
		float UnitsPerPixel { get { return orthographicSize * 2f / Screen.height; } }
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			// An orthographic mapping is used even when orthographic is false, and rotation is
			// ignored; with orthographicSize 5 and a 1000-pixel-high screen, one pixel is 0.01
			// units, so the screen centre maps to the camera's x and y.
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) / UnitsPerPixel + Screen.width / 2f, (w.y - c.y) / UnitsPerPixel + Screen.height / 2f, w.z - c.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }
		public Vector3 WorldToViewportPoint(Vector3 w) { return ScreenToViewportPoint(WorldToScreenPoint(w)); }
		/// <summary>
		/// The ray always points along +z from the mapped point, whatever the camera's rotation or
		/// projection.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(p), Vector3.forward); }
		public void Render() { }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float d) { return origin + direction * d; }
	}
	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}
	public struct LayerMask
	{
		/// <summary>
		/// Only these built-in layers are known, so any user layer name gives -1 and any layer of 6
		/// or above gives "", unlike Unity, where layers up to 31 can be named in the project.
		/// </summary>
		static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public int value;
		public static int NameToLayer(string name) { return Array.IndexOf(builtin, name); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < builtin.Length ? builtin[layer] : ""; }
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
	}
	public class Collider : Component { public bool enabled { get; set; } = true; public bool isTrigger { get; set; } public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } } }
	public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
	public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; public Vector3 center { get; set; } }
	public class MeshCollider : Collider { }
	public class Rigidbody : Component { public Vector3 velocity { get; set; } public bool isKinematic { get; set; } public bool useGravity { get; set; } }
	public static class Physics
	{
		/// <summary>The collider of the object the console's `touch` holds a finger on, while it is down: any ray (any distance
		/// or mask) hits it; at other times nothing is hit (the console taps methods directly).</summary>
		internal static Collider touched;
		/// <summary>
		/// The hit carries only the collider: its point and distance stay zero.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit) { hit = new RaycastHit { collider = touched }; return touched != null; }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int mask) { return Raycast(ray, out hit); }
		public static RaycastHit[] RaycastAll(Ray ray) { RaycastHit hit; return Raycast(ray, out hit) ? new[] { hit } : new RaycastHit[0]; }
		public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int mask) { return RaycastAll(ray); }
	}

	public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
	public class AudioClip : Object
	{
		public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
		public bool LoadAudioData() { return true; }
		public float length { get; set; } = 1f;
		public int samples { get { return (int)(length * frequency); } }
		/// <summary>
		/// Every clip reports 44100 Hz and two channels, whatever audio it stands for.
		/// </summary>
		public int frequency { get { return 44100; } }
		public int channels { get { return 2; } }
		public bool isReadyToPlay { get { return true; } }
	}

	public class AudioSource : Behaviour
	{
		float startedAt = -1f;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		/// <summary>
		/// Setting time does nothing, so a script cannot seek.
		/// </summary>
		public float time { get { return isPlaying ? Time.time - startedAt : 0f; } set { } }
		public int priority { get; set; }
		public float spatialBlend { get; set; }
		public bool isPlaying { get { return startedAt >= 0 && clip != null && (loop || Time.time - startedAt < clip.length); } }
		public void Play() { startedAt = Time.time; }
		/// <summary>
		/// The delay is ignored and play starts at once, whereas Unity waits that many samples at
		/// 44.1 kHz.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { startedAt = Time.time + delay; }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Stop() { startedAt = -1f; }
		public void Pause() { }
		public void UnPause() { }
		public static void PlayClipAtPoint(AudioClip c, Vector3 p) { }
		public static void PlayClipAtPoint(AudioClip c, Vector3 p, float volume) { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float frameRate { get; set; } = 30f;
		public void AddEvent(AnimationEvent e) { }
	}
	public class AnimationEvent { public string functionName; public float time; public int intParameter; public string stringParameter; public float floatParameter; }

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed = 1f, time, weight = 1f;
		public bool enabled;
		public WrapMode wrapMode;
		public float length { get { return clip == null ? 1f : clip.length; } }
		public float normalizedTime { get { return length > 0 ? time / length : 1f; } set { time = value * length; } }
	}

	/// <summary>Legacy animation: a played clip counts as playing for its length in simulated time.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		string playing;
		float playedAt;
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				// An unknown name creates and stores a state with a blank one-second clip, whereas
				// Unity's indexer returns null. Since every lookup adds a state, GetClipCount
				// counts names looked up, not clips added.
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name, clip = new AnimationClip { name = name } };
				return s;
			}
		}
		public bool isPlaying { get { return playing != null && IsPlaying(playing); } }
		public bool IsPlaying(string name)
		{
			if (playing != name) return false;
			AnimationState s = this[name];
			return s.wrapMode == WrapMode.Loop || wrapMode == WrapMode.Loop || Time.time - playedAt < s.length / Mathf.Max(0.0001f, Mathf.Abs(s.speed));
		}
		public bool Play() { return Play(clip != null ? clip.name : "default"); }
		/// <summary>
		/// This always returns true and starts at once, whereas Unity returns false for a clip it
		/// does not have.
		/// </summary>
		public bool Play(string name) { playing = name; playedAt = Time.time; return true; }
		public bool Play(string name, PlayMode mode) { return Play(name); }
		public bool Play(PlayMode mode) { return Play(); }
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float fade) { Play(name); }
		/// <summary>
		/// The clip starts at once instead of after the current one, and CrossFade above likewise
		/// starts without a fade.
		/// </summary>
		public AnimationState PlayQueued(string name) { Play(name); return this[name]; }
		public AnimationState PlayQueued(string name, QueueMode mode) { return PlayQueued(name); }
		public void Stop() { playing = null; }
		public void Stop(string name) { if (playing == name) playing = null; }
		public void Rewind() { playedAt = Time.time; }
		public void Rewind(string name) { Rewind(); }
		public void Sample() { }
		public void AddClip(AnimationClip c, string name) { this[name].clip = c; }
		public AnimationClip GetClip(string name) { return this[name].clip; }
		public int GetClipCount() { return states.Count; }
		public IEnumerator GetEnumerator() { return states.Values.GetEnumerator(); }
	}

	public class RuntimeAnimatorController : Object { }
	public struct AnimatorStateInfo
	{
		internal int hash; internal float normalized;
		public float normalizedTime { get { return normalized; } }
		public bool IsName(string name) { return Animator.StringToHash(name) == hash; }
		public int shortNameHash { get { return hash; } }
		public int fullPathHash { get { return hash; } }
		public float length { get { return 1f; } }
	}
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		int state; float stateAt;
		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		/// <summary>
		/// string.GetHashCode can differ between runs on .NET Core, so these hashes must not be
		/// stored across runs, unlike Unity's fixed hash.
		/// </summary>
		public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }
		public void Play(string name) { Play(StringToHash(name)); }
		public void Play(string name, int layer) { Play(name); }
		public void Play(string name, int layer, float normalizedTime) { Play(name); }
		/// <summary>
		/// Layer and start time are ignored by the overloads that take them.
		/// </summary>
		public void Play(int hash) { state = hash; stateAt = Time.time; }
		public void Play(int hash, int layer, float normalizedTime) { Play(hash); }
		/// <summary>
		/// A trigger stays set until ResetTrigger, since no transition consumes it, and GetBool
		/// reads it as true.
		/// </summary>
		public void SetTrigger(string n) { parameters[n] = true; }
		public void ResetTrigger(string n) { parameters.Remove(n); }
		public void SetBool(string n, bool v) { parameters[n] = v; }
		public bool GetBool(string n) { object v; return parameters.TryGetValue(n, out v) && (bool)v; }
		public void SetInteger(string n, int v) { parameters[n] = v; }
		public int GetInteger(string n) { object v; return parameters.TryGetValue(n, out v) ? (int)v : 0; }
		public void SetFloat(string n, float v) { parameters[n] = v; }
		public float GetFloat(string n) { object v; return parameters.TryGetValue(n, out v) ? (float)v : 0f; }
		/// <summary>
		/// normalized is seconds since Play, not a fraction of the state's length; it agrees with
		/// Unity only for the fixed one-second length given above.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { hash = state, normalized = Time.time - stateAt }; }
	}

	public class ParticleSystem : Component
	{
		bool playing;
		public bool isPlaying { get { return playing; } }
		public bool isStopped { get { return !playing; } }
		public bool loop { get; set; }
		public float duration { get; set; } = 1f;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 1f;
		public float startSpeed { get; set; }
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float playbackSpeed { get; set; } = 1f;
		public bool enableEmission { get; set; } = true;
		public int particleCount { get { return 0; } }
		public struct MainModule { internal ParticleSystem ps; public float duration { get { return ps.duration; } } }
		public MainModule main { get { return new MainModule { ps = this }; } }
		/// <summary>
		/// A system plays until Stop is called, even when it does not loop, whereas Unity stops a
		/// non-looping system once its duration and particles are done.
		/// </summary>
		public void Play() { playing = true; }
		public void Play(bool withChildren) { playing = true; }
		public void Stop() { playing = false; }
		public void Stop(bool withChildren) { playing = false; }
		public void Pause() { }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Simulate(float t) { }
		public void Emit(int count) { }
		public bool IsAlive() { return playing; }
		public bool IsAlive(bool withChildren) { return playing; }
	}
	public class ParticleRenderer : Renderer { }
	public class ParticleEmitter : Component { public bool emit { get; set; } public void ClearParticles() { } public void Emit() { } }

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object loaded;
		public Object asset { get { return loaded; } }
		public Object[] allAssets { get { return loaded == null ? new Object[0] : new[] { loaded }; } }
	}
	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle bundle;
		public AssetBundle assetBundle { get { return bundle; } }
	}

	/// <summary>A downloaded bundle file stands in as its main asset: a TextAsset of its text; art in it is a blank placeholder.
	/// A file that starts with a Unity 5 bundle header ("UnityFS", NUL-separated fields such as "5.x.x") holds its text after the header's last NUL;
	/// one with no text holds a blank prefab (a sprite collection's, say); one with an image (a PNG from its signature on) holds that texture.</summary>
	public class AssetBundle : Object
	{
		byte[] raw = new byte[0];
		static readonly byte[] Png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 };	// a PNG's signature
		internal byte[] data
		{
			get
			{
				if (raw.Length < 7 || System.Text.Encoding.ASCII.GetString(raw, 0, 7) != "UnityFS") return raw;
				int start = raw.AsSpan().IndexOf(Png);
				if (start < 0) start = Array.LastIndexOf(raw, (byte)0) + 1;
				byte[] text = new byte[raw.Length - start];
				Array.Copy(raw, start, text, 0, text.Length);
				return text;
			}
			set { raw = value; }
		}
		public static AssetBundle LoadFromMemory(byte[] bytes) { return new AssetBundle { data = bytes ?? new byte[0] }; }
		public static AssetBundle CreateFromMemoryImmediate(byte[] bytes) { return LoadFromMemory(bytes); }
		public static AssetBundle LoadFromFile(string path) { return System.IO.File.Exists(path) ? new AssetBundle { data = System.IO.File.ReadAllBytes(path), name = System.IO.Path.GetFileNameWithoutExtension(path) } : null; }
		public static AssetBundle CreateFromFile(string path) { return LoadFromFile(path); }
		public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { bundle = LoadFromFile(path), done = true }; }
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] bytes) { return new AssetBundleCreateRequest { bundle = LoadFromMemory(bytes), done = true }; }
		public Object mainAsset { get { return Load(name, typeof(Object)); } }
		/// <summary>
		/// Every name is reported as present.
		/// </summary>
		public bool Contains(string n) { return true; }
		public Object Load(string n) { return Load(n, typeof(Object)); }
		public Object Load(string n, Type type)
		{
			byte[] content = data;	// what follows the header, copied once
			if (type == typeof(Object) && content.Length == 0) type = typeof(GameObject);	// a bundle of art only (nothing after its header): a blank placeholder
			if (type == typeof(Object) && content.AsSpan().StartsWith(Png)) type = typeof(Texture2D);	// a bundle of an image: its texture
			if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(content) { name = n };
			if (type == typeof(GameObject)) return new GameObject(n) { placeholder = true, isAsset = true };
			if (type == typeof(Texture2D) || type == typeof(Texture)) { var t = new Texture2D { name = n }; t.LoadImage(content); return t; }
			if (typeof(Component).IsAssignableFrom(type)) return new GameObject(n) { placeholder = true, isAsset = true }.GetComponent(type);
			return type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null ? null : (Object)Activator.CreateInstance(type);
		}
		public T Load<T>(string n) where T : Object { return (T)Load(n, typeof(T)); }
		public Object LoadAsset(string n) { return Load(n, typeof(Object)); }
		public Object LoadAsset(string n, Type type) { return Load(n, type); }
		public T LoadAsset<T>(string n) where T : Object { return (T)Load(n, typeof(T)); }
		public AssetBundleRequest LoadAsync(string n, Type type) { return new AssetBundleRequest { loaded = Load(n, type), done = true }; }
		public AssetBundleRequest LoadAssetAsync(string n, Type type) { return LoadAsync(n, type); }
		public AssetBundleRequest LoadAssetAsync<T>(string n) { return LoadAsync(n, typeof(T)); }
		public Object[] LoadAll() { return new[] { mainAsset }; }
		public Object[] LoadAllAssets() { return LoadAll(); }
		public string[] GetAllAssetNames() { return new[] { name }; }
		/// <summary>
		/// The flag is ignored: only the bundle counts as destroyed, whereas Unity with true also
		/// destroys the objects loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static long maximumAvailableDiskSpace { get; set; } = 4L << 30;
		public static long spaceFree { get { return maximumAvailableDiskSpace; } }
		public static long spaceOccupied { get { return 0; } }
		public static bool CleanCache() { return true; }
		/// <summary>
		/// Nothing counts as cached, so every version check misses.
		/// </summary>
		public static bool IsVersionCached(string url, int version) { return false; }
	}

	public static class QualitySettings { public static int vSyncCount { get; set; } public static int antiAliasing { get; set; } }

	public class GUIStyle { public int fontSize; public Color normalTextColor; public GUIStyle() { } public GUIStyle(GUIStyle other) { } }
	public class GUISkin : Object { public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle(); }
	public class GUILayoutOption { }
	/// <summary>Immediate-mode GUI (debug panels): nothing is drawn and nothing is pressed.</summary>
	public static class GUI
	{
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static GUISkin skin { get; set; } = new GUISkin();
		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static void Label(Rect r, string text) { }
		public static void Label(Rect r, string text, GUIStyle style) { }
		public static bool Button(Rect r, string text) { return false; }
		public static void Box(Rect r, string text) { }
		public static void DrawTexture(Rect r, Texture t) { }
		public static string TextField(Rect r, string text) { return text; }
		public static float HorizontalSlider(Rect r, float v, float min, float max) { return v; }
	}
	public static class GUILayout
	{
		public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float h) { return new GUILayoutOption(); }
		public static bool Button(string text, params GUILayoutOption[] o) { return false; }
		public static void Label(string text, params GUILayoutOption[] o) { }
		public static float HorizontalSlider(float v, float min, float max, params GUILayoutOption[] o) { return v; }
		public static void BeginHorizontal(params GUILayoutOption[] o) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] o) { }
		public static void EndVertical() { }
		public static void BeginArea(Rect r) { }
		public static void EndArea() { }
		public static void Space(float p) { }
		public static string TextField(string text, params GUILayoutOption[] o) { return text; }
	}
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawWireCube(Vector3 c, Vector3 s) { }
		public static void DrawWireSphere(Vector3 c, float r) { }
	}
	public static class Handheld
	{
		public static void Vibrate() { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}
}
