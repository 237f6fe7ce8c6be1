/*
 * Runs a floor platform that tracks the buildings on its cells and can pack everything on it into
 * a capsule. PackUpAsCapsule captures and clears roof and flooring, then despawns plants,
 * buildings, their stored goods and loose items. It records each of these relative to Position,
 * hands the lists to the capsule's CompBuildingCapsule and destroys the platform. The public
 * Restore methods rebuild that content at the platform's current Position. Roof and terrain lists
 * are matched to cells by the order of OccupiedRect().Cells, so they only line up on a footprint
 * of the same size. trackedBuildings is refreshed on spawn and on every rare tick.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;
using UnityEngine;
using Verse.Sound;

namespace BuildingCapsule
{
    public class Building_Platform : Building
    {
        /// <summary>
        /// Holds the buildings found on the footprint, excluding the platform itself. Only
        /// HasBuildingsOnPlatform reads its count.
        /// </summary>
        private List<Thing> trackedBuildings = new List<Thing>();
        /// <summary>
        /// The def name looked up in PackUpAsCapsule to make the capsule thing.
        /// </summary>
        private const string CapsuleDefName = "BuildingCapsule_S";
        /// <summary>
        /// A null or empty name makes Label return the plain def label; on pack-up the name is
        /// copied to the capsule.
        /// </summary>
        private string customName;

        public string CustomName
        {
            get => customName;
            set => customName = value;
        }

        public override string Label
        {
            get
            {
                if (!customName.NullOrEmpty())
                {
                    return "BuildingCapsule.Platform_LabelWithCustomName".Translate(def.label, customName);
                }
                return def.label;
            }
        }


        public override void ExposeData()
        {
            base.ExposeData();

            Scribe_Values.Look(ref customName, "customName");

            // The deep look saves each BuildingData, and through it the despawned building itself.
            Scribe_Collections.Look(ref buildingDataCache, "buildingDataCache", LookMode.Deep);
        }


        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);

            // Only a reload with a non-empty cache respawns buildings. Setting the cache to null
            // afterwards keeps the same buildings from being spawned again.
            if (respawningAfterLoad && buildingDataCache != null && buildingDataCache.Count > 0)
            {
                RestoreBuildingsFromData(buildingDataCache);
                buildingDataCache = null;
            }

            // Runs after the restore; the Contains check keeps buildings that
            // RestoreBuildingsFromData already added from being added twice.
            ScanAndTrackBuildings();
        }

        public override void TickRare()
        {
            base.TickRare();

            // Cleanup runs before the scan, so destroyed entries are dropped before new ones are
            // added.
            CleanupDestroyedBuildings();
            ScanAndTrackBuildings();
        }

        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            trackedBuildings.Clear();
            base.Destroy(mode);
        }

        private void ScanAndTrackBuildings()
        {
            // Does nothing while the platform has no map.
            if (Map == null) return;

            // Every cell of the footprint is scanned. A multi-cell building appears in several
            // cells but is added only once.
            foreach (IntVec3 cell in this.OccupiedRect().Cells)
            {
                List<Thing> things = cell.GetThingList(Map);
                foreach (Thing thing in things)
                {
                    if (thing is Building && thing != this && !trackedBuildings.Contains(thing))
                    {
                        trackedBuildings.Add(thing);
                    }
                }
            }
        }

        private void CleanupDestroyedBuildings()
        {
            trackedBuildings.RemoveAll(b => b == null || b.Destroyed);
        }

        /// <summary>
        /// Returns one entry per footprint cell, in OccupiedRect().Cells order, with null where
        /// there was no roof, and removes each roof it finds. With no map it returns an empty list,
        /// which RestoreRoofFromData ignores.
        /// </summary>
        public List<RoofDef> CaptureAndClearRoof()
        {
            List<RoofDef> roofData = new List<RoofDef>();
            if (Map == null) return roofData;

            foreach (IntVec3 cell in this.OccupiedRect().Cells)
            {
                RoofDef roof = cell.GetRoof(Map);
                roofData.Add(roof);
                if (roof != null)
                {
                    Map.roofGrid.SetRoof(cell, null);
                }
            }

            return roofData;
        }

        public List<TerrainDef> CaptureAndClearTerrain()
        {
            List<TerrainDef> terrainData = new List<TerrainDef>();
            if (Map == null) return terrainData;

            foreach (IntVec3 cell in this.OccupiedRect().Cells)
            {
                TerrainDef currentTerrain = cell.GetTerrain(Map);
                // A cell counts as floored only if its top terrain differs from a non-null
                // under-terrain. Such a cell records the floor and is reset to the under-terrain;
                // every other cell records null so the indexes stay aligned. For example, a floor
                // over soil records the floor and leaves soil, while bare ground with no
                // under-terrain records null.
                TerrainDef underTerrain = Map.terrainGrid.UnderTerrainAt(cell);
                bool shouldRecord = currentTerrain != null && underTerrain != null && currentTerrain != underTerrain;

                if (shouldRecord)
                {
                    terrainData.Add(currentTerrain);
                    Map.terrainGrid.SetTerrain(cell, underTerrain);
                }
                else
                {
                    terrainData.Add(null);
                }
            }

            return terrainData;
        }

        public void RestoreRoofFromData(List<RoofDef> roofData)
        {
            if (Map == null || roofData == null || roofData.Count == 0) return;

            var occupiedRect = this.OccupiedRect();
            // index walks the list in the same cell order used at capture, so entry i goes back to
            // the i-th cell. Null entries, and cells past the end of the list, keep their current
            // roof.
            int index = 0;

            foreach (IntVec3 cell in occupiedRect.Cells)
            {
                if (index < roofData.Count && roofData[index] != null)
                {
                    Map.roofGrid.SetRoof(cell, roofData[index]);
                }
                index++;
            }
        }

        public void RestoreTerrainFromData(List<TerrainDef> terrainData)
        {
            if (Map == null || terrainData == null || terrainData.Count == 0) return;

            var occupiedRect = this.OccupiedRect();
            int index = 0;

            // Uses the same index pairing as the roof restore; a null entry leaves the cell's
            // current terrain in place.
            foreach (IntVec3 cell in occupiedRect.Cells)
            {
                if (index < terrainData.Count)
                {
                    TerrainDef terrain = terrainData[index];
                    if (terrain != null)
                    {
                        Map.terrainGrid.SetTerrain(cell, terrain);
                    }
                }
                index++;
            }
        }

        public void RestoreBuildingsFromData(List<BuildingData> dataList)
        {
            // Each stored building is spawned at Position plus its offset, with its saved
            // rotation, and is tracked. A null building logs a warning and is skipped, and a
            // target cell off the map leaves that building unspawned.
            if (Map == null || dataList == null) return;

            foreach (var data in dataList)
            {
                if (data.building == null)
                {
                    Log.Warning("BuildingCapsule.Platform_WarnBuildingNull".Translate());
                    continue;
                }

                // For example, a platform at (50,0,40) with offset (2,0,3) spawns the building at
                // (52,0,43).
                IntVec3 newPos = Position + data.relativePos;

                if (!newPos.InBounds(Map))
                {
                    continue;
                }

                GenSpawn.Spawn(data.building, newPos, Map, data.rotation);
                trackedBuildings.Add(data.building);
            }
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }

          
            // The dialog receives the current name and the def label. Its callback writes the new
            // name straight into customName, which Label and pack-up both read.
            Command_Action renameCommand = new Command_Action
            {
                defaultLabel = "BuildingCapsule.Plugin_GizmoRenameLabel".Translate(),
                defaultDesc = "BuildingCapsule.Plugin_GizmoRenameDesc".Translate(),
                icon = ContentFinder<Texture2D>.Get("UI/Buttons/Rename"),
                action = delegate
                {
                    // 打开重命名对话框
                    Find.WindowStack.Add(new Dialog_RenamePlatform(
                        customName,
                        def.label,
                        delegate (string newName)
                        {
                            customName = newName;
                        }
                    ));
                }
            };
            yield return renameCommand;

          
            Command_Action packUpCommand = new Command_Action
            {
                defaultLabel = "BuildingCapsule.Plugin_GizmoPackUpLabel".Translate(),
                defaultDesc = "BuildingCapsule.Plugin_GizmoPackUpDesc".Translate(),
                icon = ContentFinder<Texture2D>.Get("UI/PackUpCapsule"),
                action = PackUpAsCapsule
            };
            yield return packUpCommand;
        }

        /// <summary>
        /// Roof and flooring are taken first. Then the things on the footprint are grouped,
        /// recorded relative to Position and despawned. The capsule is filled next, and the
        /// platform is destroyed only after the capsule has spawned on its old cell.
        /// </summary>
        private void PackUpAsCapsule()
        {
            ThingDef capsuleDef = DefDatabase<ThingDef>.GetNamed(CapsuleDefName);

            if (capsuleDef == null)
            {
                Log.Error("BuildingCapsule.Plugin_ErrorCapsuleDefNotFound".Translate(CapsuleDefName));
                return;
            }

            IntVec3 dropPos = Position;
            Map currentMap = Map;

            List<RoofDef> capturedRoofs = CaptureAndClearRoof();
            List<TerrainDef> capturedTerrains = CaptureAndClearTerrain();

            var allPlants = new List<Thing>();
            var allBuildings = new List<Thing>();
            var allItems = new List<Thing>();
            var allStoredItems = new List<Thing>();

            // Each thing falls into one group, checked in this order: buildings, items, then
            // plants. The platform itself and things of other categories, such as pawns, are left
            // on the map.
            foreach (IntVec3 cell in this.OccupiedRect().Cells)
            {
                List<Thing> thingsInCell = cell.GetThingList(Map);
                foreach (Thing thing in thingsInCell)
                {
                    if (thing == this)
                    {
                        continue;
                    }

                    if (thing is Building)
                    {
                        allBuildings.Add(thing);
                        continue;
                    }

                    if (thing.def.category == ThingCategory.Item)
                    {
                        allItems.Add(thing);
                        continue;
                    }

                    if (thing.def.category == ThingCategory.Plant)
                    {
                        allPlants.Add(thing);
                    }
                }
            }

            var plantData = new List<DroppedItemData>();
            // Distinct drops repeats of multi-cell things seen in several cells. Plants are
            // despawned rather than destroyed, so the same objects can be spawned again on
            // restore.
            foreach (Thing plant in allPlants.Distinct())
            {
                if (plant.Destroyed)
                {
                    continue;
                }
                plantData.Add(new DroppedItemData(plant, Position));
                plant.DeSpawn();
            }

            var storedItemsData = new List<StoredItemData>();
            var buildingsData = new List<BuildingData>();

            foreach (Thing building in allBuildings.Distinct())
            {
                if (building.Destroyed)
                {
                    continue;
                }

                // Goods held by a storage building are despawned and grouped under that building's
                // offset. Minified things are skipped here and in the loose-item loop, so they
                // stay on the map.
                if (building is Building_Storage storage && storage.slotGroup != null)
                {
                    var allStoredItemsInStorage = new List<Thing>();
                    // ToList takes a copy because DeSpawn changes what the slot group holds while
                    // the loop runs.
                    foreach (Thing item in storage.slotGroup.HeldThings.ToList())
                    {
                        if (item is MinifiedThing)
                        {
                            continue;
                        }
                        item.DeSpawn();
                        allStoredItemsInStorage.Add(item);
                        allStoredItems.Add(item);
                    }

                    // A storage building that holds nothing gets no entry.
                    if (allStoredItemsInStorage.Count > 0)
                    {
                        storedItemsData.Add(new StoredItemData(
                            building.Position - Position,
                            allStoredItemsInStorage
                        ));
                    }
                }

                // Every building, storage or not, is recorded with its offset and rotation and
                // then despawned.
                buildingsData.Add(new BuildingData(building, Position));
                building.DeSpawn();
            }

            var droppedItemsData = new List<DroppedItemData>();
            foreach (Thing item in allItems.Distinct())
            {
                if (item.Destroyed)
                {
                    continue;
                }

                // Stored goods were also collected as items from their cells, so they are skipped
                // here to avoid recording them twice.
                if (allStoredItems.Contains(item))
                {
                    continue;
                }

                if (item is MinifiedThing)
                {
                    continue;
                }

                droppedItemsData.Add(new DroppedItemData(item, Position));
                item.DeSpawn();
            }

            // All buildings are now despawned, so the tracking list is emptied.
            trackedBuildings.Clear();

            // ExtractFrom reads state from the platform, and the three item lists are then
            // attached to that state.
            var state = new PlatformStateData();
            state.ExtractFrom(this);
            state.storedStorageItems = storedItemsData;
            state.droppedItems = droppedItemsData;
            state.plants = plantData;

            Thing capsule = ThingMaker.MakeThing(capsuleDef);
            capsule.SetForbidden(false);

            // The data only reaches the capsule if it is a Thing_BuildingCapsule that has a
            // CompBuildingCapsule.
            var capsuleThing = capsule as Thing_BuildingCapsule;
            if (capsuleThing != null)
            {
                CompBuildingCapsule comp = capsuleThing.GetComp<CompBuildingCapsule>();
                if (comp != null)
                {
                    comp.CustomName = customName;
                    // 保存平台类型名称（用于重新部署时生成同类型平台）
                    comp.PlatformDefName = def.defName;
                    comp.StoredPlatformState = state;
                    comp.StoredBuildings = buildingsData;
                    comp.StoredRoofs = capturedRoofs;
                    comp.StoredTerrains = capturedTerrains;
                }
            }

            // The effects use the saved cell and map, the same values used for spawning the
            // capsule.
            FleckMaker.Static(dropPos, currentMap, FleckDefOf.PsycastSkipFlashEntry, 1.2f);
            FleckMaker.Static(dropPos, currentMap, FleckDefOf.PsycastSkipInnerExit, 0.8f);

            SoundDefOf.Psycast_Skip_Exit.PlayOneShot(new TargetInfo(dropPos, currentMap));

            GenSpawn.Spawn(capsuleThing, dropPos, currentMap);
            // Vanish mode removes the platform without leavings; this class's Destroy also clears
            // trackedBuildings.
            this.Destroy(DestroyMode.Vanish);
        }

        public void RestoreStorageItems(List<StoredItemData> storedItems)
        {
            // Each group finds its storage building again at Position plus the offset, so
            // buildings must be restored before this runs. A group whose cell is off the map, or
            // holds no storage with a slot group, is skipped.
            if (Map == null || storedItems == null || storedItems.Count == 0) return;

            foreach (var storageData in storedItems)
            {
                if (storageData.items == null || storageData.items.Count == 0)
                {
                    continue;
                }

                IntVec3 storagePos = Position + storageData.relativePos;

                if (!storagePos.InBounds(Map))
                {
                    continue;
                }

                Building_Storage storage = null;
                List<Thing> thingsAtPos = Map.thingGrid.ThingsListAt(storagePos);
                foreach (Thing thing in thingsAtPos)
                {
                    if (thing is Building_Storage stor && !thing.Destroyed)
                    {
                        storage = stor;
                        break;
                    }
                }

                if (storage == null || storage.slotGroup == null)
                {
                    continue;
                }

                List<IntVec3> allCells = storage.AllSlotCellsList();

                foreach (Thing item in storageData.items)
                {
                    if (item == null || item.Destroyed)
                    {
                        continue;
                    }

                    bool placed = false;
                    foreach (IntVec3 cell in allCells)
                    {
                        // Each item tries the slot cells in order with Direct placement, and the
                        // first cell that accepts it ends the search.
                        if (GenPlace.TryPlaceThing(item, cell, Map, ThingPlaceMode.Direct))
                        {
                            placed = true;
                            break;
                        }
                    }

                    if (!placed)
                    {
                        // If no slot cell accepts the item, it is placed near the storage
                        // building's position instead.
                        GenPlace.TryPlaceThing(item, storage.Position, Map, ThingPlaceMode.Near);
                    }
                }
            }
        }

        public void RestoreDroppedItems(List<DroppedItemData> droppedItems)
        {
            if (Map == null || droppedItems == null || droppedItems.Count == 0) return;

            foreach (var itemData in droppedItems)
            {
                if (itemData.item == null || itemData.item.Destroyed)
                {
                    continue;
                }

                IntVec3 itemPos = Position + itemData.relativePos;

                if (!itemPos.InBounds(Map))
                {
                    continue;
                }

                // Near placement puts each item at or close to its old offset; if that fails, the
                // item is spawned directly on that cell.
                if (!GenPlace.TryPlaceThing(itemData.item, itemPos, Map, ThingPlaceMode.Near))
                {
                    GenSpawn.Spawn(itemData.item, itemPos, Map, Rot4.North);
                }
            }
        }

        public void RestorePlants(List<DroppedItemData> plantDataList)
        {
            if (Map == null || plantDataList == null || plantDataList.Count == 0) return;

            foreach (var plantData in plantDataList)
            {
                if (plantData.item == null || plantData.item.Destroyed)
                {
                    continue;
                }

                IntVec3 plantPos = Position + plantData.relativePos;

                if (!plantPos.InBounds(Map))
                {
                    continue;
                }

                // Plants are spawned exactly at their offset, without checking what already stands
                // there.
                GenSpawn.Spawn(plantData.item, plantPos, Map, Rot4.North);
            }
        }

        public bool HasBuildingsOnPlatform()
        {
            // Destroyed entries are dropped before counting, so a building destroyed since the
            // last rare tick is not counted.
            CleanupDestroyedBuildings();
            return trackedBuildings.Count > 0;
        }

        /// <summary>
        /// Set only by loading a save; SpawnSetup respawns its buildings after the load and then
        /// sets it to null.
        /// </summary>
        private List<BuildingData> buildingDataCache;
    }
}
