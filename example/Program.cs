// The example plays the game's part on the stand-in: it loads the mod, builds a small map with a furnished
// platform, presses "pack up", places the capsule's deploy blueprint and ticks until a colonist has hauled it.
using System;
using System.Linq;
using BuildingCapsule;
using Verse;

static class Program
{
    /// <summary>
    /// Looks a thing def up by name; in the def database an unknown name logs an error and gives
    /// null.
    /// </summary>
    static ThingDef Def(string name) => DefDatabase<ThingDef>.GetNamed(name);

    static Thing Spawn(string def, int x, int z, Map map, int count = 1, string stuff = null)
    {
        // A null stuff name passes null stuff, so of the things spawned here only the beam is made
        // from a material.
        Thing t = ThingMaker.MakeThing(Def(def), stuff == null ? null : Def(stuff));
        t.stackCount = count;
        return GenSpawn.Spawn(t, new IntVec3(x, 0, z), map);
    }

    /// <summary>
    /// Runs the action of the first Command_Action among the thing's gizmos whose label matches
    /// exactly, as a click would; First throws if no gizmo has that label.
    /// </summary>
    static void Press(Thing thing, string label) =>
        thing.GetGizmos().OfType<Command_Action>().First(c => c.defaultLabel == label).action();

    static void Print(string title, Map map)
    {
        Console.WriteLine(title);
        // Listed by row, z then x; things sharing a cell keep their spawn order, since OrderBy is
        // stable.
        foreach (Thing t in map.spawned.OrderBy(t => t.Position.z).ThenBy(t => t.Position.x))
            Console.WriteLine($"  {t.Position,-12} {t.LabelCap}");
        for (int z = 0; z < map.Size.z; z++)
            for (int x = 0; x < map.Size.x; x++)
            {
                var c = new IntVec3(x, 0, z);
                if (map.roofGrid.RoofAt(c) != null) Console.WriteLine($"  {c,-12} roof");
                // Cells never given terrain read as the default, so only laid floors print: the
                // plank floor at cell 3, 3 shows and the Soil elsewhere does not.
                if (map.terrainGrid.TerrainAt(c) != map.terrainGrid.defaultTerrain) Console.WriteLine($"  {c,-12} {map.terrainGrid.TerrainAt(c).label}");
            }
    }

    static void Main()
    {
        LoadedModManager.LoadMod(LoadedModManager.ModRootAbove(AppContext.BaseDirectory));

        var map = new Map(16, 16);
        Find.CurrentMap = map;
        // Set before the floor is laid, so that SetTerrain keeps Soil as the floor's under-terrain
        // at cell 3, 3.
        map.terrainGrid.defaultTerrain = DefDatabase<TerrainDef>.GetNamed("Soil");
        Thing platform = Spawn("Construction_Platform_S", 2, 2, map);
        Spawn("Wall", 2, 4, map);
        Spawn("Shelf", 3, 2, map);
        Spawn("Steel", 3, 2, map, 50);
        Spawn("Beam", 4, 2, map, 10, "WoodLog");
        Spawn("WoodLog", 2, 3, map, 20);
        Spawn("Plant_Grass", 4, 4, map);
        map.terrainGrid.SetTerrain(new IntVec3(3, 0, 3), DefDatabase<TerrainDef>.GetNamed("WoodPlankFloor"));
        map.roofGrid.SetRoof(new IntVec3(3, 0, 4), DefDatabase<RoofDef>.GetNamed("RoofConstructed"));
        var colonist = (Pawn)ThingMaker.MakeThing(Def("Human"));
        colonist.name = "Ada";
        colonist.SetFaction(Faction.OfPlayer);
        GenSpawn.Spawn(colonist, new IntVec3(8, 0, 1), map);
        Print("Before:", map);

        Press(platform, "Pack up");
        // Pressing Pack up is expected to leave a BuildingCapsule_S on the map; First throws if it
        // did not.
        Thing capsule = map.listerThings.ThingsOfDef(Def("BuildingCapsule_S")).First();
        Print("Packed:", map);

        Press(capsule, "Deploy");
        // The cast assumes pressing Deploy selected the deploy designator, and throws otherwise.
        var designator = (Designator_DeployPlatform)Find.DesignatorManager.SelectedDesignator;
        var target = new IntVec3(10, 0, 10);
        // This only reports the check; the next line designates the cell whether or not it was
        // accepted.
        Console.WriteLine($"Deploy at {target}: {(designator.CanDesignateCell(target).Accepted ? "accepted" : "refused")}");
        designator.DesignateSingleCell(target);

        int ticks = 0;
        // Ticks until the capsule is destroyed, capped at 5000 ticks so a stuck job cannot loop
        // forever; the cap spans 20 rare ticks at one per 250.
        while (!capsule.Destroyed && ticks < 5000) { map.Tick(); ticks++; }
        Console.WriteLine($"After {ticks} ticks, {colonist.Label} at {colonist.Position}");
        Print("Deployed:", map);
        // Errors logged along the way, such as failed def lookups, are printed last.
        foreach (string m in Log.messages) Console.WriteLine("log: " + m);
    }
}
