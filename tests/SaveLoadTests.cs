using System.Linq;
using BuildingCapsule;
using Verse;
using Xunit;

// Job 9 of ../shared/JOBS.md: a map saved and loaded through the stand-in's Scribe and the mod's ExposeData.
public class SaveLoadTests
{
    static readonly IntVec3 Target = new IntVec3(10, 0, 10);

    [Fact]
    public void ACapsuleItsBlueprintAndANamedPlatformComeBackTheSameAndTheCapsuleDeploys()
    {
        Map map = Game.NewMap();
        Building_Platform furnished = Game.Furnished(map);
        furnished.CustomName = "Base";
        Thing_BuildingCapsule capsule = Game.PackUp(furnished);
        Pawn ada = Game.Colonist(map, "Ada", 8, 1);
        ada.apparel.Wear(capsule);
        Game.Designate(capsule.GetWornGizmos(), "BuildingCapsule.Capsule_ThrowGizmoLabel", Target);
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
        Assert.Contains("BuildingCapsule.CompBP_LogThrowerJobAccepted".Translate("Ada", Game.Blueprint(map).thingIDNumber), Log.messages);
        Game.AssertRebuiltAt(loaded, Target);
    }

    [Fact]
    public void ALoadedCapsuleProjectileDeploysWhatItCarried()
    {
        Map map = Game.NewMap();
        CompBuildingCapsule packed = Game.PackedCapsule(map).GetComp<CompBuildingCapsule>();
        var comp = Game.Spawn(map, "Projectile_BuildingCapsule", 5, 5).TryGetComp<CompCapsuleProjectile>();
        comp.storedBuildings = packed.StoredBuildings;
        comp.storedRoofs = packed.StoredRoofs;
        comp.customName = "Base";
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
