// Stand-in for the game's save/load Scribe: nothing is saved yet, so every Look leaves the value as it is.
using System.Collections.Generic;

namespace Verse
{
    public interface IExposable { void ExposeData(); }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default) { }
    }

    public static class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label) { }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode) { }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def { }
    }

    public static class Scribe_References
    {
        public static void Look<T>(ref T refee, string label) where T : Thing { }
    }
}
