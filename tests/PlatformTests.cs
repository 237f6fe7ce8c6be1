/*
 * Checks the mod content against the source, and the roof and floor capture of one platform. The
 * first test reads every .cs file under src as text, resolves each translation key, def name and
 * texture path that its regular expressions find, then checks the capsule def's comp and
 * projectile class. The second builds a bare 10x10 map without Game.NewMap, then clears and
 * restores one platform's roof and floor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BuildingCapsule;
using UnityEngine;
using Verse;
using Xunit;

public class PlatformTests
{
    [Fact]
    public void EveryDefKeyAndTextureNamedInSourceResolves()
    {
        ModContent.Load();
        string src = string.Concat(Directory.GetFiles(Path.Combine(ModContent.Root, "src"), "*.cs").Select(File.ReadAllText));
        // A Translate that returns the key itself is taken as a missing key.
        foreach (Match m in Regex.Matches(src, "\"(BuildingCapsule\\.\\w+)\"\\.Translate"))
            Assert.NotEqual(m.Groups[1].Value, m.Groups[1].Value.Translate());
        // A name passed to GetNamed counts if it is either a ThingDef or a JobDef; the name is the
        // failure message.
        foreach (Match m in Regex.Matches(src, "GetNamed\\(\"(\\w+)\""))
            Assert.True(DefDatabase<ThingDef>.GetNamed(m.Groups[1].Value, false) != null
                || DefDatabase<JobDef>.GetNamed(m.Groups[1].Value, false) != null, m.Groups[1].Value);
        foreach (Match m in Regex.Matches(src, "ContentFinder<Texture2D>\\.Get\\(\"([\\w/]+)\""))
            Assert.NotNull(ContentFinder<Texture2D>.Get(m.Groups[1].Value, false));
        var capsule = (Thing_BuildingCapsule)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("BuildingCapsule_S"));
        Assert.NotNull(capsule.GetComp<CompBuildingCapsule>());
        Assert.Equal(typeof(Projectile_Capsule), capsule.def.verbs[0].defaultProjectile.thingClass);
    }

    [Fact]
    public void RoofAndFloorAreClearedAndRestoredCellByCell()
    {
        ModContent.Load();
        var map = new Map(10, 10);
        TerrainDef soil = DefDatabase<TerrainDef>.GetNamed("Soil"), floor = DefDatabase<TerrainDef>.GetNamed("WoodPlankFloor");
        RoofDef roof = DefDatabase<RoofDef>.GetNamed("RoofConstructed");
        map.terrainGrid.defaultTerrain = soil;
        map.roofGrid.SetRoof(new IntVec3(4, 0, 3), roof);
        map.terrainGrid.SetTerrain(new IntVec3(3, 0, 4), floor);
        var platform = (Building_Platform)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Construction_Platform_S"));
        GenSpawn.Spawn(platform, new IntVec3(3, 0, 3), map);

        List<RoofDef> roofs = platform.CaptureAndClearRoof();
        List<TerrainDef> floors = platform.CaptureAndClearTerrain();

        // One entry per footprint cell, x fastest: from origin (3,3), the roof at (4,3) is index 1
        // and the floor at (3,4) is index 3.
        Assert.Equal(new RoofDef[] { null, roof, null, null, null, null, null, null, null }, roofs);
        Assert.Equal(new TerrainDef[] { null, null, null, floor, null, null, null, null, null }, floors);
        Assert.Null(map.roofGrid.RoofAt(new IntVec3(4, 0, 3)));
        // Clearing the floor leaves the map's default soil.
        Assert.Same(soil, map.terrainGrid.TerrainAt(new IntVec3(3, 0, 4)));

        platform.RestoreRoofFromData(roofs);
        platform.RestoreTerrainFromData(floors);
        Assert.Same(roof, map.roofGrid.RoofAt(new IntVec3(4, 0, 3)));
        Assert.Same(floor, map.terrainGrid.TerrainAt(new IntVec3(3, 0, 4)));
    }
}
