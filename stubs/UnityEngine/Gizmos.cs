// Stand-in for UnityEngine.Gizmos and GUI (Unity engine, not rebuilt): the editor's scene drawing and the
// immediate-mode GUI draw nothing here; a GUI button is never pressed.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text) { return false; }
		public static void Label(Rect position, string text) { }
	}
}
