// Stand-in for the game's defs and def database: plain data classes the mod looks up by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string LabelCap => label.CapitalizeFirst();
        public override string ToString() => defName;
    }

    public class ThingDef : Def
    {
        public ThingCategory category;
        public Type thingClass = typeof(ThingWithComps);
        public Texture2D uiIcon;
        public GraphicData graphicData;
        public IntVec3 size = new IntVec3(1, 0, 1);
        public IntVec3 Size => size;
        public int stackLimit = 1;
        public int maxHitPoints = 100;
        public TickerType tickerType = TickerType.Normal;
        public Traversability passability;
        public List<CompProperties> comps = new List<CompProperties>();
        public List<VerbProperties> verbs = new List<VerbProperties>();
        public string LabelAsStuff => label;
    }

    public enum TickerType { Never, Normal, Rare }
    public enum Traversability { Standable, Impassable }

    public class VerbProperties
    {
        public Type verbClass;
        public ThingDef defaultProjectile;
    }

    public class RoofDef : Def { }
    public class TerrainDef : Def { }
    public class JobDef : Def { public Type driverClass; }
    public class DesignationDef : Def { }
    public class KeyBindingDef : Def { }
    public class SoundDef : Def { }
    public class FleckDef : Def { }
    public class PawnCapacityDef : Def { }
    /// <summary>
    /// A new empty Shader on each read, where the game's def loads its shader by name and keeps it.
    /// </summary>
    public class ShaderTypeDef : Def { public Shader Shader => new Shader(); }

    public static class DefDatabase<T> where T : Def
    {
        static readonly Dictionary<string, T> defs = new Dictionary<string, T>();
        public static void Add(T def) => defs[def.defName] = def;
        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            if (defName != null && defs.TryGetValue(defName, out T def)) return def;
            if (errorOnFail) Log.Error($"Could not find {typeof(T).Name} named {defName}");
            return null;
        }
    }
}
