/*
 * Lets the player pick a cell where a capsule's platform and its stored buildings will be dropped.
 * The constructor copies the stored building list and builds the translucent preview graphics
 * once. SelectedUpdate redraws those cached graphics every frame, anchored on the cell under the
 * mouse. CanDesignateCell checks that the platform footprint and every stored building's offset
 * cell fall on the map, then applies the game's blueprint rules. DesignateSingleCell removes any
 * deploy blueprint already tied to the same capsule, spawns a new one, hands it the capsule's data
 * and thrower, and then ends the tool.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BuildingCapsule;

/// <summary>
/// 平台枢纽物投放指示器（支持拖拽设置位置）
/// </summary>
public class Designator_DeployPlatform : Designator
{
    public override int DraggableDimensions => 2;

    public override bool DragDrawMeasurements => true;

    /// <summary>
    /// Returning null means no designation is recorded; placement instead spawns a blueprint thing
    /// in DesignateSingleCell.
    /// </summary>
    protected override DesignationDef Designation => null;

    private CompBuildingCapsule capsuleComp;
    private ThingDef platformDef;
    private List<BuildingData> buildingDataList;
    private Pawn throwerPawn;

    // 预存 sub-building 图形缓存，避免每帧创建 Graphic 对象
    private List<(Graphic graphic, IntVec3 relativePos, Rot4 rotation, ThingDef def)> subBuildingGraphics;
    // 平台枢纽物图形缓存
    private Graphic platformGhostGraphic;
    // 半透明显示图形的颜色（淡蓝色）
    private static readonly Color GhostColor = new Color(0.8235294f, 0.92156863f, 1f, 0.6f);
    /// <summary>
    /// The preview is fainter in tutorial mode (alpha 0.4 instead of 0.6); it is the ghost color's alpha.
    /// </summary>
    private float GhostAlpha => TutorSystem.TutorialMode ? 0.4f : 0.6f;

    public Designator_DeployPlatform(CompBuildingCapsule comp, Pawn thrower = null)
    {
        capsuleComp = comp;
        throwerPawn = thrower;
        // A name set on the capsule instance takes precedence over the default from its
        // properties.
        string defName = comp.PlatformDefName ?? comp.Props.platformDefName;
        platformDef = DefDatabase<ThingDef>.GetNamed(defName);
        // This is a new list, so the preview keeps the entries it had at construction;
        // DesignateSingleCell still passes the capsule's own live list.
        buildingDataList = new List<BuildingData>(comp.StoredBuildings ?? new List<BuildingData>());

        icon = comp.parent.def.uiIcon;
        defaultLabel = "BuildingCapsule.Designator_DeployLabel".Translate();
        // The count passed in is the stored buildings plus one for the platform itself.
        defaultDesc = "BuildingCapsule.Designator_DeployDesc".Translate(buildingDataList.Count + 1);

        BuildGhostCache();
    }

    private void BuildGhostCache()
    {
        subBuildingGraphics = new List<(Graphic, IntVec3, Rot4, ThingDef)>();
        // Any def without graphic data gets no ghost, and that building is simply left out of the
        // preview.
        if (platformDef?.graphicData?.Graphic is Graphic platBaseGraphic)
        {
            platformGhostGraphic = CreateGhostGraphic(platBaseGraphic);
        }
        foreach (var data in buildingDataList)
        {
            var def = data.building?.def;
            if (def?.graphicData?.Graphic is Graphic baseGraphic)
            {
                var ghost = CreateGhostGraphic(baseGraphic);
                subBuildingGraphics.Add((ghost, data.relativePos, data.rotation, def));
            }
        }
    }

    private Graphic CreateGhostGraphic(Graphic baseGraphic)
    {
        return baseGraphic.GetColoredVersion(ShaderTypeDefOf.EdgeDetect.Shader, new Color(GhostColor.r, GhostColor.g, GhostColor.b, GhostAlpha), Color.white);
    }

    public override AcceptanceReport CanDesignateCell(IntVec3 c)
    {
        Map map = Find.CurrentMap;
        if (map == null)
            return false;

        // The footprint uses c as its lower-left corner and is never rotated, matching the
        // Rot4.North check below; for example, a 3x2 platform at (10,5) covers x 10–12 and z 5–6.
        var footprint = new CellRect(c.x, c.z, platformDef.Size.x, platformDef.Size.z);

        foreach (IntVec3 cell in footprint.Cells)
        {
            if (!cell.InBounds(map))
                return "BuildingCapsule.Designator_OutOfBounds".Translate();
        }

        // 附属建筑也需要在地图范围内
        foreach (var data in buildingDataList)
        {
            // Only the single offset cell is checked, not the full size of the building; an offset
            // of (4,-1) from (10,5) checks (14,4).
            IntVec3 lowerPos = c + data.relativePos;
            if (!lowerPos.InBounds(map))
                return "BuildingCapsule.Designator_SubBuildingOutOfBounds".Translate();
        }

        // GenConstruct.CanPlaceBlueprintAt 已包含大小规则、其他地图元素阻塞等检测
        var acceptanceReport = GenConstruct.CanPlaceBlueprintAt(platformDef, c, Rot4.North, map);
        if (!acceptanceReport.Accepted)
            return acceptanceReport;

        return AcceptanceReport.WasAccepted;
    }

    public override void DesignateSingleCell(IntVec3 c)
    {
        Map map = Find.CurrentMap;
        if (map == null)
            return;

        // The null check covers the case where the blueprint def cannot be found.
        ThingDef blueprintDef = DefDatabase<ThingDef>.GetNamed("Blueprint_DeployPlatform");
        if (blueprintDef == null)
        {
            Log.Error("BuildingCapsule.Designator_LogBpDefNotFound".Translate());
            return;
        }

        // 清理该胶囊已有的旧空投蓝图
        var oldBps = new List<Thing>();
        foreach (var bpThing in map.listerThings.ThingsOfDef(blueprintDef))
        {
            var comp = (bpThing as ThingWithComps)?.GetComp<CompDeployPlatformBlueprint>();
            if (comp?.Capsule == capsuleComp.parent)
            {
                oldBps.Add(bpThing);
            }
        }
        foreach (var old in oldBps)
        {
            old.Destroy(DestroyMode.Vanish);
        }

        Thing blueprintThing = ThingMaker.MakeThing(blueprintDef);
        GenSpawn.Spawn(blueprintThing, c, map, Rot4.North);

        // 将存储数据转交给蓝图
        if (blueprintThing is Blueprint_DeployPlatform blueprint)
        {
            var blueprintComp = blueprint.GetComp<CompDeployPlatformBlueprint>();
            if (blueprintComp != null)
            {
                string defName = capsuleComp.PlatformDefName ?? capsuleComp.Props.platformDefName;
                // The live stored lists of the capsule are handed over, not the copy taken in the
                // constructor.
                blueprintComp.Init(capsuleComp.parent, capsuleComp.StoredBuildings, capsuleComp.StoredRoofs,
                    capsuleComp.CustomName, c, defName);
                if (throwerPawn != null)
                {
                    blueprintComp.SetThrower(throwerPawn);
                }
            }
        }

        SoundDefOf.Designate_PlaceBuilding.PlayOneShotOnCamera(map);

        // 放置完成后取消选中
        Find.DesignatorManager.Deselect();
    }

    public override void SelectedUpdate()
    {
        base.SelectedUpdate();

        IntVec3 mouseCell = UI.MouseCell();
        if (!mouseCell.InBounds(Find.CurrentMap))
            return;

        // 半透明显示平台将要投放的位置（使用增亮色）
        if (platformGhostGraphic != null)
        {
            // The platform ghost is drawn at the mouse cell with north rotation, which is the same
            // anchor CanDesignateCell validates.
            Vector3 platDrawPos = mouseCell.ToVector3ShiftedWithAltitude(AltitudeLayer.MetaOverlays);
            platformGhostGraphic.DrawFromDef(platDrawPos, Rot4.North, platformDef, 0f);
        }

        // 半透明显示每栋附属建筑的预期位置（使用预存的 Graphic 缓存，避免每帧创建对象）
        foreach (var (baseGraphic, relativePos, rotation, def) in subBuildingGraphics)
        {
            IntVec3 buildingCell = mouseCell + relativePos;
            // Ghosts that would fall off the map are skipped, while the ones still in bounds are
            // drawn.
            if (!buildingCell.InBounds(Find.CurrentMap))
                continue;
            if (baseGraphic == null || def == null)
                continue;

            Vector3 drawPos = buildingCell.ToVector3ShiftedWithAltitude(AltitudeLayer.MetaOverlays);
            baseGraphic.DrawFromDef(drawPos, rotation, def, 0f);
        }
    }
}
