/*
 * Starts each job through gizmos, designators, float menus or the worn capsule's verb, and then
 * checks the map. Hauling and throwing run through Game.TickUntil, which ticks until the capsule
 * is destroyed. Game.AssertRebuiltAt then checks that every thing from Game.Furnished sits at the
 * same offset from Target. Link checks compare the blueprint's CompDeployPlatformBlueprint.Capsule
 * with the capsule itself.
 */
using System.Linq;
using BuildingCapsule;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

// One test a job of ../shared/JOBS.md, started as the game starts it, then the branches those jobs rest on.
public class JobTests
{
    /// <summary>
    /// Same cell that Game.Throw aims at.
    /// </summary>
    static readonly IntVec3 Target = Game.Target;

    [Fact]
    public void PackUpTakesEverythingOnThePlatformIntoANamedCapsule()
    {
        Map map = Game.NewMap();
        Building_Platform platform = Game.Furnished(map);
        platform.CustomName = "Base";
        Thing_BuildingCapsule capsule = Game.PackUp(platform);

        Assert.True(platform.Destroyed);
        // The capsule appears on the platform's own cell, (2,2).
        Assert.Equal(new IntVec3(2, 0, 2), capsule.Position);
        // Nothing but the capsule is left in the corner where Game.Furnished put its wall, shelf,
        // items and grass.
        Assert.Equal(new[] { capsule }, map.spawned.Where(t => t.Position.x < 5 && t.Position.z < 5));
        // The constructed roof over (3,4) and the plank floor at (3,3) are taken too, leaving no
        // roof and the map's default soil.
        Assert.Null(map.roofGrid.RoofAt(new IntVec3(3, 0, 4)));
        Assert.Equal("Soil", map.terrainGrid.TerrainAt(new IntVec3(3, 0, 3)).defName);
        // The custom name and the contained-buildings count of 2 are joined into one label.
        Assert.Equal("BuildingCapsule.Capsule_LabelWithCustomName".Translate(capsule.def.label, "Base")
            + "BuildingCapsule.Capsule_LabelContainedBuildings".Translate(2), capsule.Label);
        PlatformStateData state = capsule.GetComp<CompBuildingCapsule>().StoredPlatformState;
        // Steel and beams are kept in one storage entry in this order, loose wood goes to
        // droppedItems and grass to plants.
        Assert.Equal(new[] { "Steel", "Beam" }, state.storedStorageItems.Single().items.Select(t => t.def.defName));
        Assert.Equal("WoodLog", state.droppedItems.Single().item.def.defName);
        Assert.Equal("Plant_Grass", state.plants.Single().item.def.defName);
    }

    [Fact]
    public void DeployDesignatorRefusesCellsOffTheMapAndReplacesTheCapsulesOlderBlueprint()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.PackedCapsule(map);
        CompBuildingCapsule comp = capsule.GetComp<CompBuildingCapsule>();
        // An extra building record widens the layout, so the sub-building check can fail on a cell
        // where the platform alone would fit.
        comp.StoredBuildings.Add(new BuildingData(Game.Spawn(map, "Wall", 7, 2), new IntVec3(2, 0, 2)));
        Game.Press(capsule.GetGizmos(), "BuildingCapsule.CapsuleComp_DeployLabel");
        var designator = (Designator_DeployPlatform)Find.DesignatorManager.SelectedDesignator;

        // On the 16-wide map, x 14 fails for the platform itself, x 11 only for the extra
        // building, and x 10 fits both.
        Assert.Equal("BuildingCapsule.Designator_OutOfBounds".Translate(), designator.CanDesignateCell(new IntVec3(14, 0, 5)).Reason);
        Assert.Equal("BuildingCapsule.Designator_SubBuildingOutOfBounds".Translate(), designator.CanDesignateCell(new IntVec3(11, 0, 5)).Reason);
        Assert.True(designator.CanDesignateCell(new IntVec3(10, 0, 5)).Accepted);

        // Deploying the same capsule again below must destroy this first blueprint, so a capsule
        // keeps at most one blueprint.
        designator.DesignateSingleCell(new IntVec3(6, 0, 10));
        Thing first = Game.Blueprint(map);
        Game.Deploy(capsule, Target);
        Assert.True(first.Destroyed);
        var blueprint = (Blueprint_DeployPlatform)Game.Blueprint(map);
        Assert.Equal(Target, blueprint.Position);
        Assert.Same(capsule, blueprint.GetComp<CompDeployPlatformBlueprint>().Capsule);
        Assert.Null(Find.DesignatorManager.SelectedDesignator);
    }

    [Fact]
    public void TheNearestFreeColonistHaulsTheCapsuleAndThePlatformIsRebuilt()
    {
        Map map = Game.NewMap();
        Building_Platform packed = Game.Furnished(map);
        packed.CustomName = "Base";
        Thing_BuildingCapsule capsule = Game.PackUp(packed);
        // Ada is nearer the capsule at (2,2) than Bob, so she takes the job and Bob must stay
        // where he was placed.
        Pawn near = Game.Colonist(map, "Ada", 8, 8), far = Game.Colonist(map, "Bob", 15, 0);
        Game.Deploy(capsule, Target);

        Game.TickUntil(map, () => capsule.Destroyed);

        Assert.Null(Game.Blueprint(map));
        Game.AssertRebuiltAt(map, Target);
        var platform = (Building_Platform)Target.GetThingList(map).First();
        // The custom name set before packing survives the trip.
        Assert.Equal("Base", platform.CustomName);
        Assert.Null(near.carryTracker.CarriedThing);
        Assert.Equal(new IntVec3(15, 0, 0), far.Position);
    }

    [Fact]
    public void BatteryFuelAndSwitchStateComeBackOnTheRebuiltPlatform()
    {
        Map map = Game.NewMap();
        ThingDef def = Game.Def("Construction_Platform_S");
        // A platform def with battery, fuel and on/off comps is added at run time, sharing the
        // small platform's size.
        DefDatabase<ThingDef>.Add(new ThingDef
        {
            defName = "PoweredPlatform", label = "powered platform", thingClass = typeof(Building_Platform), category = ThingCategory.Building,
            size = def.size, tickerType = TickerType.Rare,
            comps = { new CompProperties_Battery { storedEnergyMax = 600f }, new CompProperties_Refuelable(), new CompProperties { compClass = typeof(CompFlickable) } }
        });
        Building_Platform packed = Game.Furnished(map, "PoweredPlatform");
        packed.HitPoints = 70;
        packed.GetComp<CompPowerBattery>().SetStoredEnergyPct(0.5f);
        packed.GetComp<CompRefuelable>().Refuel(20f);
        packed.GetComp<CompFlickable>().DoFlick();
        Thing_BuildingCapsule capsule = Game.PackUp(packed);
        Game.Colonist(map, "Ada", 8, 8);
        Game.Deploy(capsule, Target);

        Game.TickUntil(map, () => capsule.Destroyed);

        var platform = (Building_Platform)Target.GetThingList(map).First();
        Assert.Equal("PoweredPlatform", platform.def.defName);
        Assert.Equal(70, platform.HitPoints);
        // Half of storedEnergyMax 600 gives 300.
        Assert.Equal(300f, platform.GetComp<CompPowerBattery>().StoredEnergy);
        Assert.Equal(20f, platform.GetComp<CompRefuelable>().Fuel);
        Assert.False(platform.GetComp<CompFlickable>().SwitchIsOn);
    }

    [Fact]
    public void AColonistWearingTheCapsuleThrowsItAtTheBlueprint()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.WornByAda(map, out Pawn ada);
        // The worn capsule's deploy command (its throw command is pressed in the tests below).
        int blueprint = Game.Designate(capsule.GetWornGizmos(), "BuildingCapsule.ApparelGizmo_DeployLabel", Target).thingIDNumber;

        Game.TickUntil(map, () => capsule.Destroyed);

        // The log line names the thrower and the blueprint's ID, read before the blueprint is used
        // up.
        Assert.Contains("BuildingCapsule.CompBP_LogThrowerJobAccepted".Translate(ada.Label, blueprint), Log.messages);
        Assert.Empty(ada.apparel.WornApparel);
        Assert.Null(ada.carryTracker.CarriedThing);
        Game.AssertRebuiltAt(map, Target);
    }

    [Fact]
    public void TheWornCapsulesVerbSpawnsALinkedBlueprintAndUsesItsCharge()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.WornByAda(map, out Pawn ada);
        var reloadable = capsule.GetComp<CompApparelReloadable>();

        // Casting at Target spends the verb's charge and spawns the blueprint without any gizmo.
        Assert.True(reloadable.PrimaryVerb.TryStartCastOn(new JobTarget(Target)));

        Assert.Equal(0, reloadable.remainingCharges);
        Assert.Same(capsule, Game.Blueprint(map).TryGetComp<CompDeployPlatformBlueprint>().Capsule);
        Game.TickUntil(map, () => capsule.Destroyed);
        Assert.Empty(ada.apparel.WornApparel);
        Game.AssertRebuiltAt(map, Target);
    }

    [Fact]
    public void ACapsuleTakenOffAfterTheThrowOrderIsHauledInstead()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.WornByAda(map, out Pawn ada);
        Game.Throw(capsule);
        // Taking the capsule off and dropping it after the throw order makes the job fall back to
        // hauling, as the log line below records.
        ada.apparel.Remove(capsule);
        GenPlace.TryPlaceThing(capsule, ada.Position, map, ThingPlaceMode.Near);

        Game.TickUntil(map, () => capsule.Destroyed);

        Assert.Contains("BuildingCapsule.CompBP_LogThrowerNotWearing".Translate(capsule.thingIDNumber), Log.messages);
        Game.AssertRebuiltAt(map, Target);
    }

    [Fact]
    public void TheCapsuleMenuOffersHaulingOnlyToAFreeLinkedBlueprint()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.PackedCapsule(map);
        Pawn ada = Game.Colonist(map, "Ada", 8, 1), bob = Game.Colonist(map, "Bob", 15, 0);
        // Before any blueprint exists, the haul option is shown disabled, while extracting is
        // already allowed.
        Assert.True(Game.Option(capsule.GetFloatMenuOptions(ada), "BuildingCapsule.Capsule_FloatMenuNoBlueprint").Disabled);
        Assert.False(Game.Option(capsule.GetFloatMenuOptions(ada), "BuildingCapsule.CapsuleComp_ExtractLabel").Disabled);
        Game.Deploy(capsule, Target);

        Game.Option(capsule.GetFloatMenuOptions(ada), "BuildingCapsule.Capsule_FloatMenuHaul").action();

        Assert.Same(capsule, ada.CurJob.targetB.Thing);
        // For Bob, the option comes back disabled under the cannot-reach label.
        Assert.True(Game.Option(capsule.GetFloatMenuOptions(bob), "BuildingCapsule.Capsule_FloatMenuCannotReach").Disabled);
        Game.TickUntil(map, () => capsule.Destroyed);
        Game.AssertRebuiltAt(map, Target);
    }

    [Fact]
    public void TheBlueprintMenuPrioritizesCancelsAndTellsWhenTheCapsuleIsOutOfReachOrGone()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.PackedCapsule(map);
        Pawn ada = Game.Colonist(map, "Ada", 8, 1), bob = Game.Colonist(map, "Bob", 15, 0);
        Thing blueprint = Game.Deploy(capsule, Target);

        Game.Option(blueprint.GetFloatMenuOptions(ada), "BuildingCapsule.Blueprint_Prioritize").action();
        // Prioritizing gives Ada a job aimed at the blueprint and reserves the capsule for the
        // player faction.
        Assert.Same(blueprint, ada.CurJob.targetA.Thing);
        Assert.True(map.reservationManager.IsReservedByAnyoneOf(capsule, Faction.OfPlayer));
        Game.Option(blueprint.GetFloatMenuOptions(ada), "BuildingCapsule.Blueprint_CancelFloatMenu").action();
        Assert.True(blueprint.Destroyed);

        blueprint = Game.Deploy(capsule, Target);
        Game.Press(blueprint.GetGizmos(), "BuildingCapsule.Blueprint_CancelGizmoLabel");
        Assert.True(blueprint.Destroyed);

        blueprint = Game.Deploy(capsule, Target);
        // Bob carrying the capsule makes it unreachable from Ada's blueprint menu.
        bob.carryTracker.TryStartCarry(capsule);
        Assert.True(Game.Option(blueprint.GetFloatMenuOptions(ada), "BuildingCapsule.Blueprint_CannotReach").Disabled);
        capsule.Destroy(DestroyMode.Vanish);
        Assert.True(Game.Option(blueprint.GetFloatMenuOptions(ada), "BuildingCapsule.Blueprint_CapsuleNotExist").Disabled);
        // Once the capsule is gone, the menu shrinks to that one disabled option.
        Assert.Single(blueprint.GetFloatMenuOptions(ada));
    }

    [Fact]
    public void ACapsuleProjectileDeploysItsPlatformAndRemovesItselfOnImpact()
    {
        Map map = Game.NewMap();
        Projectile_Capsule projectile = Game.CarryingProjectile(map);
        var comp = projectile.GetComp<CompCapsuleProjectile>();

        // Deploying straight from the projectile comp rebuilds without hauling; wall and roof land
        // at (0,2) and (1,2) from Target, the offsets they had from the platform at (2,2).
        comp.Deploy(Target, map);

        var platform = (Building_Platform)map.spawned.Single(t => t.Position == Target);
        Assert.Equal("Construction_Platform_S", platform.def.defName);
        Assert.Equal("Base", platform.CustomName);
        Assert.Equal("Wall", map.spawned.Single(t => t.Position == new IntVec3(10, 0, 12)).def.defName);
        Assert.NotNull(map.roofGrid.RoofAt(new IntVec3(11, 0, 12)));

        GenSpawn.Spawn(projectile, new IntVec3(5, 0, 5), map);
        projectile.Launch(platform, new IntVec3(6, 0, 6), 2);
        map.Tick();
        map.Tick();
        // Two ticks after the launch the projectile must already be destroyed.
        Assert.True(projectile.Destroyed);
    }
}
