/*
 * Sits on a placed deployment blueprint and brings the capsule to it. Init copies the capsule's
 * buildings, roofs, name and platform def name, then builds a cached ghost preview that PostDraw
 * renders over the site. On each rare tick until a job has been started, it does one of two
 * things. If a thrower was set and is still wearing the capsule, it orders them to throw it.
 * Otherwise it picks the nearest free colonist to haul the capsule over, reserving both blueprint
 * and capsule. FinishDeploy replaces the blueprint with a player-owned platform, restores the
 * stored state, plants, items, roofs and terrain, and then destroys the capsule.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace BuildingCapsule
{
    public class CompDeployPlatformBlueprint : ThingComp
    {
        public Thing Capsule => capsule;

        private Thing capsule;
        private List<BuildingData> storedBuildings;
        private List<RoofDef> storedRoofs;
        private string customName;
        private IntVec3 platformOrigin;
        private string platformDefName;
        /// <summary>
        /// Once true, rare ticks issue no further jobs until ResetJobCreated clears it. It is
        /// saved, so a loaded game keeps the same gating.
        /// </summary>
        private bool jobCreated = false;
        private Pawn throwerPawn;

        /// <summary>
        /// These ghost fields are not saved. After loading, ghostCacheBuilt is false, so the first
        /// PostDraw rebuilds them from the saved def name and buildings.
        /// </summary>
        private ThingDef platformDef;
        private List<(Graphic graphic, IntVec3 relativePos, Rot4 rotation, ThingDef def)> subBuildingGraphics;
        private Graphic platformGhostGraphic;
        private bool ghostCacheBuilt = false;

        private static readonly Color GhostColor = new Color(0.8235294f, 0.92156863f, 1f, 0.6f);

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_References.Look(ref capsule, "capsule");
            Scribe_Collections.Look(ref storedBuildings, "storedBuildings", LookMode.Deep);
            Scribe_Collections.Look(ref storedRoofs, "storedRoofs", LookMode.Def);
            Scribe_Values.Look(ref customName, "customName");
            Scribe_Values.Look(ref platformOrigin, "platformOrigin");
            Scribe_Values.Look(ref jobCreated, "jobCreated", false);
            Scribe_References.Look(ref throwerPawn, "throwerPawn");
            Scribe_Values.Look(ref platformDefName, "platformDefName");
        }

        public void Init(Thing capsule, List<BuildingData> buildings, List<RoofDef> roofs, string name, IntVec3 origin, string platformDefName = null)
        {
            this.capsule = capsule;
            // The lists are copied, so later changes to the caller's lists do not alter what this
            // blueprint deploys. Null inputs become empty lists.
            this.storedBuildings = new List<BuildingData>(buildings ?? new List<BuildingData>());
            this.storedRoofs = new List<RoofDef>(roofs ?? new List<RoofDef>());
            this.customName = name;
            this.platformOrigin = origin;
            this.jobCreated = false;
            // The def name comes from the explicit argument first. Next comes the capsule comp's
            // value, which itself falls back to its props. The small platform def is the last
            // resort.
            this.platformDefName = platformDefName
                ?? (capsule as ThingWithComps)?.GetComp<CompBuildingCapsule>()?.PlatformDefName
                ?? "Construction_Platform_S";

            BuildGhostCache();
        }

        public void SetThrower(Pawn pawn)
        {
            throwerPawn = pawn;
        }

        private void BuildGhostCache()
        {
            // If the stored name yields null, the small platform def is used, so the ghost can
            // still show a platform.
            platformDef = DefDatabase<ThingDef>.GetNamed(platformDefName, true);
            if (platformDef == null)
                platformDef = DefDatabase<ThingDef>.GetNamed("Construction_Platform_S", true);

            subBuildingGraphics = new List<(Graphic, IntVec3, Rot4, ThingDef)>();

            if (platformDef?.graphicData?.Graphic != null)
            {
                platformGhostGraphic = CreateGhostGraphic(platformDef.graphicData.Graphic);
            }

            if (storedBuildings != null)
            {
                foreach (var data in storedBuildings)
                {
                    // Entries with no building, or whose def has no graphic, are left out of the
                    // preview. They stay in storedBuildings and are still deployed.
                    ThingDef buildingDef = data.building?.def;
                    if (buildingDef?.graphicData?.Graphic != null)
                    {
                        Graphic ghostGraphic = CreateGhostGraphic(buildingDef.graphicData.Graphic);
                        subBuildingGraphics.Add((ghostGraphic, data.relativePos, data.rotation, buildingDef));
                    }
                }
            }

            ghostCacheBuilt = true;
        }

        private static Graphic CreateGhostGraphic(Graphic baseGraphic)
        {
            // Recolors the graphic with the edge-detect shader and a translucent pale tint, so the
            // ghost shows as an outline rather than a solid building.
            return baseGraphic.GetColoredVersion(
                ShaderTypeDefOf.EdgeDetect.Shader,
                GhostColor,
                Color.white);
        }

        public override void CompTickRare()
        {
            base.CompTickRare();

            // Job creation succeeds at most once. Later ticks do nothing until ResetJobCreated is
            // called.
            if (jobCreated)
                return;

            if (capsule == null || capsule.Destroyed)
                return;

            Map map = parent.Map;
            if (map == null)
                return;

            // A set thrower takes priority over hauling. Hauling is tried only after the thrower
            // is cleared, which happens when the thrower becomes invalid or stops wearing the
            // capsule.
            if (throwerPawn != null)
            {
                TryCreateThrowJob(map);
                return;
            }

            TryCreateHaulJob(map);
        }

        private void TryCreateThrowJob(Map map)
        {
            // An invalid thrower is dropped, so the next rare tick falls back to hauling.
            if (throwerPawn == null || throwerPawn.Destroyed || throwerPawn.Dead || !throwerPawn.Spawned)
            {
                Log.Message("BuildingCapsule.CompBP_LogThrowerPawnInvalid".Translate());
                throwerPawn = null;
                return;
            }

            var capsuleThing = throwerPawn.apparel?.WornApparel?.OfType<Thing_BuildingCapsule>().FirstOrDefault(a => a == capsule);
            if (capsuleThing == null)
            {
                Log.Message("BuildingCapsule.CompBP_LogThrowerNotWearing".Translate(capsule?.thingIDNumber ?? 0));
                throwerPawn = null;
                return;
            }

            // A valid thrower who cannot reach the blueprint is kept, and the throw is retried on
            // the next rare tick.
            if (!throwerPawn.CanReach(parent, PathEndMode.Touch, Danger.Some))
            {
                Log.Message("BuildingCapsule.CompBP_LogThrowerCannotReach".Translate(parent.thingIDNumber));
                return;
            }

            JobDef jobDef = DefDatabase<JobDef>.GetNamed("ThrowCapsuleAtBlueprint", true);
            if (jobDef == null)
            {
                Log.Error("BuildingCapsule.CompBP_LogJobDefNotFound".Translate());
                return;
            }

            Job job = JobMaker.MakeJob(jobDef, parent);
            // The pawn's current job is forcibly interrupted so the throw starts at once.
            // jobCreated is set only after the start call.
            throwerPawn.jobs.StartJob(job, JobCondition.InterruptForced, null, false, true, null, null, false, true, null, false, true);
            jobCreated = true;
            Log.Message("BuildingCapsule.CompBP_LogThrowerJobAccepted".Translate(throwerPawn.Label, parent.thingIDNumber));
        }

        private void TryCreateHaulJob(Map map)
        {
            // A player reservation on either the blueprint or the capsule counts as a delivery
            // already under way, so no second hauler is assigned.
            if (map.reservationManager.IsReservedByAnyoneOf(parent, Faction.OfPlayer))
                return;

            if (map.reservationManager.IsReservedByAnyoneOf(capsule, Faction.OfPlayer))
                return;

            Pawn availablePawn = FindBestPawn(map);
            if (availablePawn == null)
                return;

            JobDef jobDef = DefDatabase<JobDef>.GetNamed("DeliverCapsuleToBlueprint", true);
            if (jobDef == null)
                return;

            // Target A is the blueprint and target B is the capsule. A single capsule is carried
            // to a non-storage cell.
            Job job = JobMaker.MakeJob(jobDef, parent, capsule);
            job.count = 1;
            job.haulMode = HaulMode.ToCellNonStorage;

            // Both reservations are checked before either is made, so a failure leaves nothing
            // half-reserved. Both are then taken before the job starts, so other pawns cannot
            // claim either thing.
            if (!availablePawn.CanReserve(parent, 1, -1, null, false))
                return;
            if (!availablePawn.CanReserve(capsule, 1, -1, null, false))
                return;

            availablePawn.Reserve(parent, job, 1, -1, null, true, false);
            availablePawn.Reserve(capsule, job, 1, -1, null, true, false);

            availablePawn.jobs.StartJob(job, JobCondition.InterruptForced, null, false, true, null, null, false, false, null, false, true, false);
            jobCreated = true;
        }

        private Pawn FindBestPawn(Map map)
        {
            Pawn best = null;
            float bestDistance = float.MaxValue;

            foreach (Pawn pawn in map.mapPawns.FreeColonistsSpawned)
            {
                if (pawn.Downed || pawn.IsPrisoner)
                    continue;
                if (!pawn.health.capacities.CapableOf(PawnCapacityDefOf.Manipulation))
                    continue;
                if (pawn.Drafted)
                    continue;
                // Only pawns with no job, or pawns waiting or walking somewhere, count as free.
                // Any other job rules the pawn out.
                if (pawn.CurJob != null && pawn.CurJob.def != JobDefOf.Wait_MaintainPosture && pawn.CurJob.def != JobDefOf.Wait && pawn.CurJob.def != JobDefOf.Goto)
                    continue;
                if (!pawn.CanReach(parent, PathEndMode.Touch, Danger.Some))
                    continue;
                if (!pawn.CanReach(capsule, PathEndMode.ClosestTouch, Danger.Some))
                    continue;
                if (!pawn.CanReserve(parent))
                    continue;
                if (!pawn.CanReserve(capsule))
                    continue;

                // The score is the sum of squared distances to the capsule and to the blueprint. A
                // pawn 3 cells from the capsule and 4 from the blueprint scores 9 + 16 = 25, which
                // beats a pawn at 5 and 1 (25 + 1 = 26).
                float distance = pawn.Position.DistanceToSquared(capsule.Position) + pawn.Position.DistanceToSquared(parent.Position);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = pawn;
                }
            }
            return best;
        }

        public void ResetJobCreated()
        {
            jobCreated = false;
        }

        public override void PostDraw()
        {
            base.PostDraw();

            // The cache is rebuilt lazily here, which covers loaded blueprints whose unsaved ghost
            // fields start empty.
            if (!ghostCacheBuilt)
                BuildGhostCache();

            IntVec3 center = parent.Position;
            Map map = parent.Map;

            if (map == null)
                return;

            if (platformGhostGraphic != null)
            {
                // The platform ghost is drawn facing north at the blueprint cell, on the
                // meta-overlay altitude layer.
                Vector3 platformPos = center.ToVector3ShiftedWithAltitude(AltitudeLayer.MetaOverlays);
                platformGhostGraphic.DrawFromDef(
                    platformPos,
                    Rot4.North,
                    platformDef,
                    0f);
            }

            if (subBuildingGraphics != null)
            {
                foreach (var item in subBuildingGraphics)
                {
                    if (item.graphic is null || item.def is null)
                        continue;

                    // Each building ghost is placed at its stored offset from the blueprint cell.
                    // Offsets that land off the map are skipped.
                    IntVec3 cellPos = center + item.relativePos;
                    if (!cellPos.InBounds(map))
                        continue;

                    Vector3 drawPos = cellPos.ToVector3ShiftedWithAltitude(AltitudeLayer.MetaOverlays);
                    item.graphic.DrawFromDef(
                        drawPos,
                        item.rotation,
                        item.def,
                        0f);
                }
            }
        }

        public void FinishDeploy()
        {
            Map map = parent.Map;
            if (map == null)
                return;

            IntVec3 center = parent.Position;
            // The def is looked up again here rather than taken from the cached field, with the
            // same small-platform fallback.
            ThingDef platformDef = DefDatabase<ThingDef>.GetNamed(platformDefName, true);
            if (platformDef == null)
                platformDef = DefDatabase<ThingDef>.GetNamed("Construction_Platform_S", true);

            ThingWithComps capsuleWithComps = capsule as ThingWithComps;
            // The capsule comp is fetched before anything is destroyed, because the state, plants,
            // items and terrain are read from it later.
            CompBuildingCapsule capsuleComp = capsuleWithComps?.GetComp<CompBuildingCapsule>();

            // The blueprint is removed first. The skip effects and sound then play at its former
            // cell.
            parent.Destroy(DestroyMode.Vanish);

            FleckMaker.Static(center, map, FleckDefOf.PsycastSkipFlashEntry, 1.2f);
            FleckMaker.Static(center, map, FleckDefOf.PsycastSkipInnerExit, 0.8f);
            SoundDefOf.Psycast_Skip_Entry.PlayOneShot(new TargetInfo(center, map));

            Thing result = ThingMaker.MakeThing(platformDef);
            result.SetFaction(Faction.OfPlayer);
            GenSpawn.Spawn(result, center, map);

            if (result is Building_Platform platform)
            {
                // Buildings and roofs come from this blueprint's own copies. The state, plants,
                // storage items, dropped items and terrain come from the capsule comp. Each step
                // is skipped when its data is null or empty, and the name is written right after
                // the state is applied.
                capsuleComp?.StoredPlatformState?.ApplyTo(platform);

                if (!customName.NullOrEmpty())
                    platform.CustomName = customName;

                if (storedBuildings != null && storedBuildings.Count > 0)
                    platform.RestoreBuildingsFromData(storedBuildings);

                if (capsuleComp?.StoredPlatformState?.plants != null && capsuleComp.StoredPlatformState.plants.Count > 0)
                {
                    platform.RestorePlants(capsuleComp.StoredPlatformState.plants);
                }

                if (capsuleComp?.StoredPlatformState?.storedStorageItems != null && capsuleComp.StoredPlatformState.storedStorageItems.Count > 0)
                {
                    platform.RestoreStorageItems(capsuleComp.StoredPlatformState.storedStorageItems);
                }

                if (capsuleComp?.StoredPlatformState?.droppedItems != null && capsuleComp.StoredPlatformState.droppedItems.Count > 0)
                {
                    platform.RestoreDroppedItems(capsuleComp.StoredPlatformState.droppedItems);
                }

                if (storedRoofs != null && storedRoofs.Count > 0)
                    platform.RestoreRoofFromData(storedRoofs);

                if (capsuleComp?.StoredTerrains != null && capsuleComp.StoredTerrains.Count > 0)
                    platform.RestoreTerrainFromData(capsuleComp.StoredTerrains);
            }

            // The capsule is destroyed last, after its data has been passed to the platform's
            // restore methods. A capsule that is already destroyed is left alone.
            if (capsule != null && !capsule.Destroyed)
                capsule.Destroy(DestroyMode.Vanish);
        }
    }
}
