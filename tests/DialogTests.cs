/*
 * Opens the rename and extract windows the way a player does, with a gizmo or a float-menu option,
 * then drives them one frame at a time with Game.Type, Game.Click and raw key events. Each test
 * starts on a fresh map, so an empty Find.WindowStack.Windows shows that the window closed. Rows
 * and Fields read what the open window draws in a new frame, in draw order.
 */
using System.Linq;
using BuildingCapsule;
using UnityEngine;
using Verse;
using Xunit;

// The rename and extract windows (jobs 1, 3 and 8), opened from the commands and menus that open them in the game.
public class DialogTests
{
    /// <summary>
    /// Only spawned things are summed, so items still held in the capsule are left out; after
    /// extracting 30 of 50 steel this gives 30.
    /// </summary>
    static int Count(Map map, string def) => map.listerThings.ThingsOfDef(Game.Def(def)).Where(t => t.Spawned).Sum(t => t.stackCount);

    /// <summary>
    /// Label texts in draw order with the first label dropped, leaving the item rows and the
    /// summary line.
    /// </summary>
    static string[] Rows() => Game.Frame().Where(w => w.kind == "label").Skip(1).Select(w => w.text).ToArray();

    /// <summary>
    /// Index n here is the field that Game.Type(text, n) writes to.
    /// </summary>
    static string[] Fields() => Game.Frame().Where(w => w.kind == "field").Select(w => w.text).ToArray();

    [Fact]
    public void PlatformRenameCommandNamesThePlatformWithTheTrimmedText()
    {
        Map map = Game.NewMap();
        var platform = (Building_Platform)Game.Spawn(map, "Construction_Platform_S", 2, 2);
        Game.Press(platform.GetGizmos(), "BuildingCapsule.Plugin_GizmoRenameLabel");
        Game.Type("  Base  ");
        Game.Click("BuildingCapsule.Dialog_Confirm".Translate());

        Assert.Empty(Find.WindowStack.Windows);
        Assert.Equal("BuildingCapsule.Platform_LabelWithCustomName".Translate(platform.def.label, "Base"), platform.Label);
    }

    [Fact]
    public void CapsuleRenameCommandTakesTheNameOnEnter()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.PackedCapsule(map);
        Game.Press(capsule.GetGizmos(), "BuildingCapsule.CapsuleComp_RenameLabel");
        Game.Type(" Depot");
        // A raw Return key-down event confirms without any button, and the leading space of "
        // Depot" is trimmed.
        Game.Frame(new UnityEngine.Event { type = EventType.KeyDown, keyCode = KeyCode.Return });

        Assert.Empty(Find.WindowStack.Windows);
        // StartsWith because the capsule label continues past the name, for example with the
        // contained-buildings text.
        Assert.StartsWith("BuildingCapsule.Capsule_LabelWithCustomName".Translate(capsule.def.label, "Depot"), capsule.Label);
    }

    [Fact]
    public void RenameDialogKeepsTheNameOnCancelOrCrossAndClearsItOnClearOrABlankName()
    {
        Map map = Game.NewMap();
        var platform = (Building_Platform)Game.Spawn(map, "Construction_Platform_S", 2, 2);
        platform.CustomName = "Base";
        // Presses the gizmo again on each call; a null button accepts as Enter does, and every
        // path must leave no window open.
        void Rename(string typed, string button)
        {
            Game.Press(platform.GetGizmos(), "BuildingCapsule.Plugin_GizmoRenameLabel");
            Game.Type(typed);
            if (button == null) Find.WindowStack.AcceptKeyPressed();
            else Game.Click(button);
            Assert.Empty(Find.WindowStack.Windows);
        }

        Game.Press(platform.GetGizmos(), "BuildingCapsule.Plugin_GizmoRenameLabel");
        Assert.Contains("BuildingCapsule.Dialog_HintCurrentName".Translate(platform.def.label, "Base"), Game.Frame()[1].text);
        // The next Rename checks that the cross closed the window, since a window left open would
        // fail its Assert.Empty.
        Game.Click("X");
        Rename("Yard", "BuildingCapsule.Dialog_Cancel".Translate());
        Assert.Equal("Base", platform.CustomName);
        Rename(" Yard ", null);
        Assert.Equal("Yard", platform.CustomName);
        Rename("Other", "BuildingCapsule.Dialog_ClearName".Translate());
        Assert.Equal(platform.def.label, platform.Label);
        platform.CustomName = "Base";
        // A name of only spaces trims to empty and is stored as "", not left as "Base".
        Rename("   ", "BuildingCapsule.Dialog_Confirm".Translate());
        Assert.Equal("", platform.CustomName);
    }

    [Fact]
    public void ExtractCommandPlacesTheChosenItemsNextToTheCapsuleAndRebuildsTheRows()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.PackedCapsule(map);
        Game.Press(capsule.GetGizmos(), "BuildingCapsule.CapsuleComp_ExtractLabel");
        Assert.Equal(new[] { "beam（wood） x10", "Steel x50", "Wood x20" }, Rows());
        // The second ">>" button sits on the Steel row and selects the whole stack of 50.
        Game.Click(">>", 1);
        Game.Click("BuildingCapsule.DialogExtract_Confirm".Translate());

        Thing steel = map.listerThings.ThingsOfDef(Game.Def("Steel")).Single();
        Assert.True(steel.Spawned && steel.stackCount == 50);
        // A squared distance of at most 2 puts the steel on a cell touching the capsule, diagonals
        // included.
        Assert.True(steel.Position.DistanceToSquared(capsule.Position) <= 2);
        Assert.Equal(new[] { "Beam" }, capsule.GetComp<CompBuildingCapsule>().StoredPlatformState.storedStorageItems.Single().items.Select(t => t.def.defName));
        Assert.Equal(new[] { "beam（wood） x10", "Wood x20" }, Rows());
    }

    [Fact]
    public void WornCapsuleAndMenuOpenTheExtractWindowPlacingItemsByTheWearer()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.PackedCapsule(map);
        Pawn ada = Game.Colonist(map, "Ada", 8, 1);
        Game.Option(capsule.GetFloatMenuOptions(ada), "BuildingCapsule.CapsuleComp_ExtractLabel").action();
        Assert.IsType<Dialog_ExtractItems>(Find.WindowStack.Windows.Single());
        Game.Click("X");

        ada.apparel.Wear(capsule);
        Game.Press(capsule.GetWornGizmos(), "BuildingCapsule.CapsuleComp_ExtractLabel");
        // The third row is Wood; once the capsule is worn, its 20 logs are placed next to Ada.
        Game.Click(">>", 2);
        Game.Click("BuildingCapsule.DialogExtract_Confirm".Translate());
        Thing wood = map.listerThings.ThingsOfDef(Game.Def("WoodLog")).Single(t => t.Spawned);
        Assert.Equal(20, wood.stackCount);
        Assert.True(wood.Position.DistanceToSquared(ada.Position) <= 2);
    }

    [Fact]
    public void ExtractWindowClampsTypedAmountsSplitsStacksAndCarriesAmountsOver()
    {
        Map map = Game.NewMap();
        Thing_BuildingCapsule capsule = Game.PackedCapsule(map);
        PlatformStateData state = capsule.GetComp<CompBuildingCapsule>().StoredPlatformState;
        Game.Press(capsule.GetGizmos(), "BuildingCapsule.CapsuleComp_ExtractLabel");
        Game.Type("999", 2);
        Game.Type("30", 1);
        Game.Click(">", 0);
        // The typed 999 is shown as typed; it is only capped against the stock afterwards.
        Assert.Equal("999", Fields()[2]);
        // 51 = 1 beam from ">" + 30 steel + 20 wood, the 999 capped at the 20 wood stored.
        Assert.Contains("BuildingCapsule.DialogExtract_Summary".Translate(51), Rows());
        Game.Click("BuildingCapsule.DialogExtract_Confirm".Translate());

        Assert.Equal((30, 20, 1, 9, 20), (Count(map, "Steel"), state.storedStorageItems.Single().items[0].stackCount, Count(map, "Beam"), state.storedStorageItems.Single().items[1].stackCount, Count(map, "WoodLog")));
        Assert.Empty(state.droppedItems);
        // The Wood row is gone; beams keep the amount 1, and steel's 30 is cut to the 20 still
        // stored.
        Assert.Equal(new[] { "1", "20" }, Fields());
        Game.Click(">>", 0);
        Game.Click("BuildingCapsule.DialogExtract_Confirm".Translate());

        Assert.Equal(new[] { "BuildingCapsule.DialogExtract_NoItems".Translate() }, Rows());
        // With nothing stored, the capsule no longer offers the extract command.
        Assert.DoesNotContain(capsule.GetGizmos().OfType<Command_Action>(), c => c.defaultLabel == "BuildingCapsule.CapsuleComp_ExtractLabel".Translate());
        Game.Click("BuildingCapsule.DialogExtract_Close".Translate());
        Assert.Empty(Find.WindowStack.Windows);
    }
}
