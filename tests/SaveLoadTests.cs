/*
 * Saves a map to text with Scribe.SaveMap, loads it into a new map and requires that saving the
 * loaded map gives the same text. It then checks that the worn capsule, its blueprint link, a
 * named platform and a flying projectile still behave as before loading.
 */
using System.Linq;
using BuildingCapsule;
using Verse;
using Xunit;

// Job 9 of ../shared/JOBS.md: a map saved and loaded through the stand-in's Scribe and the mod's ExposeData.
public class SaveLoadTests
{
    static readonly IntVec3 Target = Game.Target;

    [Fact]
    public void ACapsuleItsBlueprintAndANamedPlatformComeBackTheSameAndTheCapsuleDeploys()
    {
        Map map = Game.NewMap();
        // The capsule is worn and thrown, so loading must bring back both the wearer and the
        // blueprint link.
        Thing_BuildingCapsule capsule = Game.WornByAda(map, out _);
        capsule.GetComp<CompBuildingCapsule>().CustomName = "Base";
        Game.Throw(capsule);
        var named = (Building_Platform)Game.Spawn(map, "Construction_Platform_S", 12, 2);
        named.CustomName = "Mine";

        string save = Scribe.SaveMap(map);
        Map loaded = Scribe.LoadMap(save);
        Find.CurrentMap = loaded;

        Assert.Equal(save, Scribe.SaveMap(loaded));
        var loadedAda = (Pawn)loaded.spawned.Single(t => t is Pawn);
        var loadedCapsule = (Thing_BuildingCapsule)loadedAda.apparel.WornApparel.Single();
        Assert.Equal(capsule.Label, loadedCapsule.Label);
        Assert.Same(loadedCapsule, Game.Blueprint(loaded).TryGetComp<CompDeployPlatformBlueprint>().Capsule);
        Assert.Equal(named.Label, loaded.spawned.OfType<Building_Platform>().Single().Label);

        Game.TickUntil(loaded, () => loadedCapsule.Destroyed);
        // The blueprint ID read from the old map appears in the log of the loaded one, so IDs
        // survive the round trip.
        Assert.Contains("BuildingCapsule.CompBP_LogThrowerJobAccepted".Translate("Ada", Game.Blueprint(map).thingIDNumber), Log.messages);
        Game.AssertRebuiltAt(loaded, Target);
    }

    [Fact]
    public void ALoadedCapsuleProjectileDeploysWhatItCarried()
    {
        Map map = Game.NewMap();
        var comp = GenSpawn.Spawn(Game.CarryingProjectile(map), new IntVec3(5, 0, 5), map).TryGetComp<CompCapsuleProjectile>();
        // CarryingProjectile sets only buildings, roofs and name, so the platform def is set here.
        comp.platformDef = Game.Def("Construction_Platform_S");

        string save = Scribe.SaveMap(map);
        Map loaded = Scribe.LoadMap(save);
        Assert.Equal(save, Scribe.SaveMap(loaded));
        loaded.spawned.OfType<Projectile_Capsule>().Single().GetComp<CompCapsuleProjectile>().Deploy(Target, loaded);

        var platform = (Building_Platform)loaded.spawned.Single(t => t.Position == Target);
        Assert.Equal("Base", platform.CustomName);
        Assert.Equal("Wall", loaded.spawned.Single(t => t.Position == new IntVec3(10, 0, 12)).def.defName);
        Assert.NotNull(loaded.roofGrid.RoofAt(new IntVec3(11, 0, 12)));
    }
}
