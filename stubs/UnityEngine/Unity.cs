// Stand-in for the engine's value types, GUI calls and input events used by the mod; nothing is drawn.
namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public class Texture2D { }
    public class Shader { }

    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class GUI
    {
        public static string nextControlName, focusedControl;
        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode) { }
        public static void SetNextControlName(string name) => nextControlName = name;
        public static void FocusControl(string name) => focusedControl = name;
    }

    public enum EventType { Repaint, KeyDown, Used }
    public enum KeyCode { None, Return = 13, Escape = 27, KeypadEnter = 271 }

    public class Event
    {
        /// <summary>
        /// One event that keeps its state until code changes it, where Unity sets Event.current
        /// anew for each GUI event it processes.
        /// </summary>
        public static Event current = new Event();
        public EventType type = EventType.Repaint;
        public KeyCode keyCode;
        public void Use() => type = EventType.Used;
    }
}
