// Stand-in for the game's save/load Scribe: a plain XML document. Saving writes each Look under the current node.
// Loading reads the values back (a def only in def mode) and remakes deep-saved things from their defs through ThingMaker;
// then every loaded object's ExposeData runs once more, so that references, saved as thing IDs, are set to the loaded things.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public interface IExposable { void ExposeData(); }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement node;
        internal static readonly Dictionary<int, Thing> things = new Dictionary<int, Thing>();
        static readonly List<(object obj, XElement node)> loaded = new List<(object, XElement)>();

        // A map as XML text: its grids and, deep, every spawned thing.
        public static string SaveMap(Map map)
        {
            var root = new XElement("map", new XAttribute("sizeX", map.Size.x), new XAttribute("sizeZ", map.Size.z));
            List<Thing> spawned = new List<Thing>(map.spawned);
            (mode, node) = (LoadSaveMode.Saving, root);
            map.ExposeData();
            Scribe_Collections.Look(ref spawned, "things", LookMode.Deep);
            mode = LoadSaveMode.Inactive;
            return root.ToString();
        }

        // A new map from SaveMap's text, its things spawned again as after a load.
        public static Map LoadMap(string xml)
        {
            XElement root = XElement.Parse(xml);
            var map = new Map((int)root.Attribute("sizeX"), (int)root.Attribute("sizeZ"));
            List<Thing> spawned = null;
            (mode, node) = (LoadSaveMode.LoadingVars, root);
            map.ExposeData();
            Scribe_Collections.Look(ref spawned, "things", LookMode.Deep);
            mode = LoadSaveMode.ResolvingCrossRefs;
            foreach (var (obj, e) in loaded) ExposeUnder(e, obj);
            mode = LoadSaveMode.Inactive;
            loaded.Clear();
            things.Clear();
            foreach (Thing t in spawned) GenSpawn.Spawn(t, t.Position, map, t.Rotation, true);
            return map;
        }

        internal static string ToText(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();

        // A def by its name, as def mode and a thing's def and stuff load it.
        internal static object DefNamed(string s, Type t) =>
            s == null ? null : typeof(DefDatabase<>).MakeGenericType(t).GetMethod("GetNamed").Invoke(null, new object[] { s, true });

        // Value mode parses plain values only: a def saved as a value does not load, as in the game.
        internal static object FromText(string s, Type t)
        {
            if (s == null) return null;
            if (typeof(Def).IsAssignableFrom(t))
            {
                Log.Error($"Cannot load {t.Name} '{s}' as a value; defs load in def mode");
                return null;
            }
            if (t == typeof(IntVec3))
            {
                int[] p = s.Trim('(', ')').Split(',').Select(int.Parse).ToArray();
                return new IntVec3(p[0], p[1], p[2]);
            }
            if (t == typeof(Rot4)) return new Rot4 { AsInt = int.Parse(s) };
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static XElement Null(string label) => new XElement(label, new XAttribute("IsNull", true));

        internal static XElement WriteValue(string label, object v) => v == null ? Null(label) : new XElement(label, ToText(v));

        internal static object ReadValue(XElement e, Type t, bool def = false) =>
            e.Attribute("IsNull") != null ? null : def ? DefNamed(e.Value, t) : FromText(e.Value, t);

        internal static XElement WriteDeep(string label, object v)
        {
            if (v == null) return Null(label);
            var e = new XElement(label);
            if (v is Thing t)
            {
                e.SetAttributeValue("def", t.def.defName);
                e.SetAttributeValue("stuff", t.Stuff?.defName);
            }
            ExposeUnder(e, v);
            return e;
        }

        internal static object ReadDeep(XElement e, Type type)
        {
            if (e.Attribute("IsNull") != null) return null;
            object v = typeof(Thing).IsAssignableFrom(type)
                ? ThingMaker.MakeThing((ThingDef)DefNamed((string)e.Attribute("def"), typeof(ThingDef)), (ThingDef)DefNamed((string)e.Attribute("stuff"), typeof(ThingDef)))
                : Activator.CreateInstance(type, true);
            loaded.Add((v, e));
            ExposeUnder(e, v);
            return v;
        }

        // Runs the object's ExposeData with its own element as the current node.
        static void ExposeUnder(XElement e, object v)
        {
            XElement parent = node;
            node = e;
            if (v is Thing t) t.ExposeData();
            else ((IExposable)v).ExposeData();
            node = parent;
        }

        // An array of defs, such as a grid's cells, saved as a list.
        internal static void LookArray<T>(T[] array, string label)
        {
            List<T> list = array.ToList();
            Scribe_Collections.Look(ref list, label, LookMode.Def);
            if (mode == LoadSaveMode.LoadingVars) list?.CopyTo(array);
        }
    }

    public static class Scribe_Values
    {
        // A value equal to the default is left out, and a missing one loads as the default.
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving && value != null && !value.Equals(defaultValue))
                Scribe.node.Add(Scribe.WriteValue(label, value));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement e = Scribe.node.Element(label);
                value = e == null ? defaultValue : (T)Scribe.ReadValue(e, typeof(T));
            }
        }
    }

    public static class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label)
        {
            if (Scribe.mode == LoadSaveMode.Saving) Scribe.node.Add(Scribe.WriteDeep(label, target));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement e = Scribe.node.Element(label);
                target = e == null ? default : (T)Scribe.ReadDeep(e, typeof(T));
            }
        }
    }

    public static class Scribe_Collections
    {
        // A null list is left out and loads as null; entries are "li" elements, deep, as values or as def names.
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            bool deep = lookMode == LookMode.Deep;
            if (Scribe.mode == LoadSaveMode.Saving && list != null)
                Scribe.node.Add(new XElement(label, list.Select(v => deep ? Scribe.WriteDeep("li", v) : Scribe.WriteValue("li", v))));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
                list = Scribe.node.Element(label)?.Elements("li")
                    .Select(li => (T)(deep ? Scribe.ReadDeep(li, typeof(T)) : Scribe.ReadValue(li, typeof(T), lookMode == LookMode.Def))).ToList();
        }
    }

    public static class Scribe_Defs
    {
        // Saved as the def's name and loaded by it.
        public static void Look<T>(ref T value, string label) where T : Def
        {
            if (Scribe.mode == LoadSaveMode.Saving && value != null)
                Scribe.node.Add(Scribe.WriteValue(label, value));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
                value = (T)Scribe.DefNamed(Scribe.node.Element(label)?.Value, typeof(T));
        }
    }

    public static class Scribe_References
    {
        // Saved as the thing's ID; set once everything is loaded, or null when the thing was not in the save.
        public static void Look<T>(ref T refee, string label) where T : Thing
        {
            if (Scribe.mode == LoadSaveMode.Saving && refee != null)
                Scribe.node.Add(new XElement(label, refee.thingIDNumber));
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
            {
                XElement e = Scribe.node.Element(label);
                refee = e != null && Scribe.things.TryGetValue((int)e, out Thing t) ? t as T : null;
            }
        }
    }
}
