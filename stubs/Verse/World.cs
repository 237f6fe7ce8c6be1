// Stand-in for the game's global helpers: making, spawning and placing things, logging, the current map and UI roots, textures and translation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.stuffInt = stuff;
            if (thing is ThingWithComps twc)
                foreach (CompProperties props in def.comps)
                {
                    var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                    comp.parent = twc;
                    twc.comps.Add(comp);
                    comp.Initialize(props);
                }
            thing.PostMake();
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot = default, bool respawningAfterLoad = false)
        {
            newThing.Position = loc;
            newThing.Rotation = rot;
            newThing.SpawnSetup(map, respawningAfterLoad);
            return newThing;
        }
    }

    public static class GenPlace
    {
        // Direct puts the thing on the cell; Near takes the nearest such cell, by rings. A cell takes a thing when
        // nothing impassable stands there, and an item only when no other item lies there.
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
        {
            if (thing.Spawned) thing.DeSpawn();
            for (int r = 0; r < (mode == ThingPlaceMode.Direct ? 1 : Math.Max(map.Size.x, map.Size.z)); r++)
                for (int dz = -r; dz <= r; dz++)
                    for (int dx = -r; dx <= r; dx++)
                    {
                        IntVec3 c = center + new IntVec3(dx, 0, dz);
                        if (Math.Max(Math.Abs(dx), Math.Abs(dz)) != r || !c.InBounds(map)) continue;
                        // Items never stack here, because any item on a cell keeps another item
                        // off it, whereas the game's placement can merge a stack into a matching
                        // one nearby.
                        if (map.thingGrid.ThingsListAt(c).Exists(t => t.def.passability == Traversability.Impassable
                            || thing.def.category == ThingCategory.Item && t.def.category == ThingCategory.Item)) continue;
                        GenSpawn.Spawn(thing, c, map);
                        return true;
                    }
            return false;
        }
    }

    public static class GenConstruct
    {
        public static AcceptanceReport CanPlaceBlueprintAt(ThingDef def, IntVec3 center, Rot4 rot, Map map)
        {
            // Only the bounds are checked, so any in-bounds spot is accepted even over walls or
            // other buildings, unlike the game, which also checks what stands there.
            foreach (IntVec3 c in new CellRect(center.x, center.z, def.Size.x, def.Size.z).Cells)
                if (!c.InBounds(map)) return "Out of bounds";
            return AcceptanceReport.WasAccepted;
        }
    }

    public static class FleckMaker
    {
        /// <summary>
        /// An empty body: no fleck is made or shown, unlike the game.
        /// </summary>
        public static void Static(IntVec3 cell, Map map, FleckDef def, float scale) { }
    }

    public static class Log
    {
        public static readonly List<string> messages = new List<string>();
        public static void Message(string text) => messages.Add(text);
        public static void Warning(string text) => messages.Add("Warning: " + text);
        public static void Error(string text) => messages.Add("Error: " + text);
    }

    public static class Find
    {
        public static Map CurrentMap { get; set; }
        public static DesignatorManager DesignatorManager { get; set; } = new DesignatorManager();
        public static WindowStack WindowStack { get; set; } = new WindowStack();
    }

    public static class TutorSystem
    {
        public static bool TutorialMode => false;
    }

    // Finds a texture by path in the loaded mods' Textures/ folders or the game's own (embedded Core/Textures/).
    public static class ContentFinder<T> where T : class, new()
    {
        static readonly Dictionary<string, T> loaded = new Dictionary<string, T>();
        public static T Get(string itemPath, bool reportFailure = true)
        {
            if (loaded.TryGetValue(itemPath, out T item)) return item;
            string file = itemPath + ".png";
            if (LoadedModManager.textureRoots.Exists(r => File.Exists(Path.Combine(r, file)))
                || LoadedModManager.Core().Contains("Textures/" + file))
                return loaded[itemPath] = new T();
            if (reportFailure) Log.Error($"Could not load {typeof(T).Name} at {itemPath}");
            return null;
        }
    }

    public static class GenText
    {
        // The loaded Keyed text with {0}, {1}... filled; an unknown key gives the key and its arguments.
        public static string Translate(this string key, params object[] args)
        {
            if (LoadedModManager.keyed.TryGetValue(key, out string text))
            {
                for (int i = 0; i < args.Length; i++) text = text.Replace("{" + i + "}", args[i]?.ToString());
                return text;
            }
            text = key;
            for (int i = 0; i < args.Length; i++) text += (i == 0 ? ": " : ", ") + args[i];
            return text;
        }
        public static bool NullOrEmpty(this string s) => string.IsNullOrEmpty(s);
        public static string CapitalizeFirst(this string s) =>
            string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        public static bool Any<T>(this List<T> list, Predicate<T> predicate) => list.Exists(predicate);
    }
}
