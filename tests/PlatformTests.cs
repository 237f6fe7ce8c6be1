using System.Collections.Generic;
using BuildingCapsule;
using Verse;
using Xunit;

public class PlatformTests
{
    static Building_Platform SpawnPlatform(Map map)
    {
        var def = new ThingDef { defName = "TestPlatform", label = "platform", thingClass = typeof(Building_Platform), size = new IntVec3(2, 0, 2) };
        var platform = (Building_Platform)ThingMaker.MakeThing(def);
        GenSpawn.Spawn(platform, new IntVec3(3, 0, 3), map);
        return platform;
    }

    [Fact]
    public void RoofAndFloorAreClearedAndRestoredCellByCell()
    {
        var map = new Map(10, 10);
        var soil = new TerrainDef { defName = "Soil" };
        var floor = new TerrainDef { defName = "WoodFloor" };
        var roof = new RoofDef { defName = "RoofConstructed" };
        map.terrainGrid.defaultTerrain = soil;
        map.roofGrid.SetRoof(new IntVec3(4, 0, 3), roof);
        map.terrainGrid.SetTerrain(new IntVec3(3, 0, 4), floor);
        Building_Platform platform = SpawnPlatform(map);

        List<RoofDef> roofs = platform.CaptureAndClearRoof();
        List<TerrainDef> floors = platform.CaptureAndClearTerrain();

        Assert.Equal(new RoofDef[] { null, roof, null, null }, roofs);
        Assert.Equal(new TerrainDef[] { null, null, floor, null }, floors);
        Assert.Null(map.roofGrid.RoofAt(new IntVec3(4, 0, 3)));
        Assert.Same(soil, map.terrainGrid.TerrainAt(new IntVec3(3, 0, 4)));

        platform.RestoreRoofFromData(roofs);
        platform.RestoreTerrainFromData(floors);
        Assert.Same(roof, map.roofGrid.RoofAt(new IntVec3(4, 0, 3)));
        Assert.Same(floor, map.terrainGrid.TerrainAt(new IntVec3(3, 0, 4)));
    }
}
