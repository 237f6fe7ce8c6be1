using System;
using System.Collections.Generic;
using System.Linq;
using BuildingCapsule;
using Verse;
using Xunit;

// The stand-in's game state (current map, selected designator, log) is global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game's part for the tests, as the example does: a 16x16 soil map, things at cells, colonists, gizmos pressed.
public static class Game
{
    public static ThingDef Def(string name) => DefDatabase<ThingDef>.GetNamed(name);

    public static Map NewMap()
    {
        ModContent.Load();
        var map = new Map(16, 16);
        map.terrainGrid.defaultTerrain = DefDatabase<TerrainDef>.GetNamed("Soil");
        Find.CurrentMap = map;
        Find.DesignatorManager.Deselect();
        Find.WindowStack = new WindowStack();
        Log.messages.Clear();
        return map;
    }

    public static Thing Spawn(Map map, string def, int x, int z, int count = 1, string stuff = null)
    {
        Thing t = ThingMaker.MakeThing(Def(def), stuff == null ? null : Def(stuff));
        t.stackCount = count;
        return GenSpawn.Spawn(t, new IntVec3(x, 0, z), map);
    }

    public static Pawn Colonist(Map map, string name, int x, int z)
    {
        var pawn = (Pawn)ThingMaker.MakeThing(Def("Human"));
        pawn.name = name;
        pawn.SetFaction(Faction.OfPlayer);
        GenSpawn.Spawn(pawn, new IntVec3(x, 0, z), map);
        return pawn;
    }

    public static void Press(IEnumerable<Gizmo> gizmos, string key) =>
        gizmos.OfType<Command_Action>().Single(c => c.defaultLabel == key.Translate()).action();

    // One frame of the open windows; what they drew.
    public static List<Widget> Frame(UnityEngine.Event input = null) => Find.WindowStack.WindowStackOnGUI(input);

    static int IndexOf(string kind, string text, int nth) =>
        Frame().Select((w, i) => (w, i)).Where(p => p.w.kind == kind && (text == null || p.w.text == text)).ElementAt(nth).i;

    // Clicks the nth button with this text on the next frame.
    public static void Click(string text, int nth = 0)
    {
        Widgets.clickAt = IndexOf("button", text, nth);
        Frame();
    }

    // Types into the nth text field on the next frame.
    public static void Type(string text, int nth = 0)
    {
        Widgets.typeAt = IndexOf("field", null, nth);
        Widgets.typed = text;
        Frame();
    }

    public static FloatMenuOption Option(IEnumerable<FloatMenuOption> options, string key, params object[] args) =>
        options.Single(o => o.Label == key.Translate(args));

    // A platform at (2,2) with a wall, a shelf holding steel and beams, loose wood, grass, a floor and a roof.
    public static Building_Platform Furnished(Map map, string platformDef = "Construction_Platform_S")
    {
        var platform = (Building_Platform)Spawn(map, platformDef, 2, 2);
        Spawn(map, "Wall", 2, 4);
        Spawn(map, "Shelf", 3, 2);
        Spawn(map, "Steel", 3, 2, 50);
        Spawn(map, "Beam", 4, 2, 10, "WoodLog");
        Spawn(map, "WoodLog", 2, 3, 20);
        Spawn(map, "Plant_Grass", 4, 4);
        map.terrainGrid.SetTerrain(new IntVec3(3, 0, 3), DefDatabase<TerrainDef>.GetNamed("WoodPlankFloor"));
        map.roofGrid.SetRoof(new IntVec3(3, 0, 4), DefDatabase<RoofDef>.GetNamed("RoofConstructed"));
        return platform;
    }

    public static Thing_BuildingCapsule PackUp(Building_Platform platform)
    {
        Map map = platform.Map;
        Press(platform.GetGizmos(), "BuildingCapsule.Plugin_GizmoPackUpLabel");
        return (Thing_BuildingCapsule)map.listerThings.ThingsOfDef(Def("BuildingCapsule_S")).Single();
    }

    public static Thing_BuildingCapsule PackedCapsule(Map map) => PackUp(Furnished(map));

    // Presses the command that selects a deploy designator and places the blueprint at the cell.
    public static Thing Designate(IEnumerable<Gizmo> gizmos, string key, IntVec3 cell)
    {
        Press(gizmos, key);
        Find.DesignatorManager.SelectedDesignator.DesignateSingleCell(cell);
        return Blueprint(Find.CurrentMap);
    }

    public static Thing Deploy(Thing capsule, IntVec3 cell) => Designate(capsule.GetGizmos(), "BuildingCapsule.CapsuleComp_DeployLabel", cell);

    // The cell the job tests deploy and throw at.
    public static readonly IntVec3 Target = new IntVec3(10, 0, 10);

    // A packed capsule worn by Ada at (8,1).
    public static Thing_BuildingCapsule WornByAda(Map map, out Pawn ada)
    {
        Thing_BuildingCapsule capsule = PackedCapsule(map);
        ada = Colonist(map, "Ada", 8, 1);
        ada.apparel.Wear(capsule);
        return capsule;
    }

    public static Thing Throw(Thing_BuildingCapsule capsule) => Designate(capsule.GetWornGizmos(), "BuildingCapsule.Capsule_ThrowGizmoLabel", Target);

    // A capsule projectile, not spawned, carrying a packed capsule's buildings and roofs and the name "Base".
    public static Projectile_Capsule CarryingProjectile(Map map)
    {
        CompBuildingCapsule packed = PackedCapsule(map).GetComp<CompBuildingCapsule>();
        var projectile = (Projectile_Capsule)ThingMaker.MakeThing(Def("Projectile_BuildingCapsule"));
        var comp = projectile.GetComp<CompCapsuleProjectile>();
        comp.storedBuildings = packed.StoredBuildings;
        comp.storedRoofs = packed.StoredRoofs;
        comp.customName = "Base";
        return projectile;
    }

    public static Thing Blueprint(Map map) => map.listerThings.ThingsOfDef(Def("Blueprint_DeployPlatform")).SingleOrDefault();

    public static void TickUntil(Map map, Func<bool> done)
    {
        for (int i = 0; i < 5000 && !done(); i++) map.Tick();
        Assert.True(done());
    }

    // What a rebuilt platform at the origin must hold: everything of PackedCapsule at the same offsets.
    public static void AssertRebuiltAt(Map map, IntVec3 o)
    {
        string At(int dx, int dz) => string.Join(",", map.spawned.Where(t => t.Position == new IntVec3(o.x + dx, 0, o.z + dz) && !(t is Pawn)).Select(t => t.def.defName + "x" + t.stackCount));
        Assert.Equal("Construction_Platform_Sx1", At(0, 0));
        Assert.Equal("Wallx1", At(0, 2));
        Assert.Equal("Shelfx1,Steelx50", At(1, 0));
        Assert.Equal("Beamx10", At(2, 0));
        Assert.Equal("WoodLogx20", At(0, 1));
        Assert.Equal("Plant_Grassx1", At(2, 2));
        Assert.Equal("WoodPlankFloor", map.terrainGrid.TerrainAt(new IntVec3(o.x + 1, 0, o.z + 1)).defName);
        Assert.NotNull(map.roofGrid.RoofAt(new IntVec3(o.x + 1, 0, o.z + 2)));
    }
}
