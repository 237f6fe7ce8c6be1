// Stand-in for the game's content loading: a mod folder's Defs/ XML (classes by name, comps by their
// properties' compClass), its English Keyed strings and its Textures/. The game's own defs and textures
// that the jobs need are embedded in this assembly under Core/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public static class LoadedModManager
    {
        static readonly HashSet<string> loaded = new HashSet<string>();
        static readonly List<(object obj, FieldInfo field, string defName)> crossRefs = new List<(object, FieldInfo, string)>();
        internal static readonly List<string> textureRoots = new List<string>();
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static void LoadMod(string rootDir)
        {
            lock (loaded)
            {
                if (loaded.Add("Core"))
                    foreach (string name in Core().Where(n => n.StartsWith("Defs/")))
                        LoadDefs(XDocument.Load(typeof(LoadedModManager).Assembly.GetManifestResourceStream(name)));
                rootDir = Path.GetFullPath(rootDir);
                if (!loaded.Add(rootDir)) return;
                textureRoots.Add(Path.Combine(rootDir, "Textures"));
                string keyedDir = Path.Combine(rootDir, "Languages", "English", "Keyed");
                if (Directory.Exists(keyedDir))
                    foreach (string file in Directory.GetFiles(keyedDir, "*.xml"))
                        foreach (XElement e in XDocument.Load(file).Root.Elements()) keyed[e.Name.LocalName] = e.Value;
                foreach (string file in Directory.GetFiles(Path.Combine(rootDir, "Defs"), "*.xml", SearchOption.AllDirectories))
                    LoadDefs(XDocument.Load(file));
                foreach (var (obj, field, defName) in crossRefs)
                    field.SetValue(obj, typeof(DefDatabase<>).MakeGenericType(field.FieldType).GetMethod("GetNamed").Invoke(null, new object[] { defName, true }));
                crossRefs.Clear();
            }
        }

        // The mod folder (the one holding About/About.xml) that holds dir, as the game finds a mod among its mods.
        public static string ModRootAbove(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        // Names of the embedded Core/ files, as paths relative to Core/.
        internal static IEnumerable<string> Core() =>
            typeof(LoadedModManager).Assembly.GetManifestResourceNames().Select(n => n.Replace('\\', '/'));

        static void LoadDefs(XDocument doc)
        {
            // Attributes of def elements, such as ParentName and Abstract, are not read here, so
            // defs do not inherit from parents as in the game, and abstract defs are added like
            // any other.
            foreach (XElement e in doc.Root.Elements())
            {
                Type type = TypeByName(e.Name.LocalName);
                var def = (Def)Fill(Activator.CreateInstance(type), e);
                typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new object[] { def });
                if (def is ThingDef td && td.graphicData?.texPath != null)
                    td.uiIcon = ContentFinder<UnityEngine.Texture2D>.Get(td.graphicData.texPath, false);
            }
        }

        static object Fill(object obj, XElement e)
        {
            foreach (XElement child in e.Elements())
            {
                FieldInfo field = obj.GetType().GetField(child.Name.LocalName);
                if (field == null) { Log.Error($"{obj.GetType().Name} has no field {child.Name.LocalName}"); continue; }
                if (typeof(Def).IsAssignableFrom(field.FieldType)) crossRefs.Add((obj, field, child.Value));
                else field.SetValue(obj, Parse(field.FieldType, child));
            }
            return obj;
        }

        static object Parse(Type type, XElement e)
        {
            string text = e.Value.Trim();
            if (type == typeof(string)) return text;
            if (type == typeof(Type)) return TypeByName(text);
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(IntVec3))
            {
                int[] n = text.Trim('(', ')').Split(',').Select(s => int.Parse(s.Trim())).ToArray();
                return n.Length == 2 ? new IntVec3(n[0], 0, n[1]) : new IntVec3(n[0], n[1], n[2]);
            }
            if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                Type item = type.GetGenericArguments()[0];
                foreach (XElement li in e.Elements("li")) list.Add(Parse(item, li));
                return list;
            }
            string cls = (string)e.Attribute("Class");
            return Fill(Activator.CreateInstance(cls != null ? TypeByName(cls) : type), e);
        }

        // A full name, or a short name in one of the game's namespaces.
        static Type TypeByName(string name)
        {
            foreach (Assembly a in Assemblies())
                foreach (string full in new[] { name, "Verse." + name, "RimWorld." + name, "Verse.AI." + name })
                    if (a.GetType(full) is Type t) return t;
            throw new TypeLoadException("No class named " + name);
        }

        // The loaded assemblies, then the ones they reference (the mod's assembly the program links).
        static IEnumerable<Assembly> Assemblies()
        {
            Assembly[] loadedNow = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in loadedNow) yield return a;
            foreach (AssemblyName r in loadedNow.SelectMany(a => a.GetReferencedAssemblies()).Distinct())
            {
                Assembly a = null;
                try { a = Assembly.Load(r); } catch (Exception) { }
                if (a != null) yield return a;
            }
        }
    }
}
