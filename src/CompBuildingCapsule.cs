/*
 * Holds what is needed to rebuild a packed platform: an optional name, the platform def name, the
 * shared platform state, the buildings, the roofs and the terrain. All of it is saved with the
 * capsule. While the capsule lies spawned on a map, it offers rename and deploy commands. It also
 * offers an extract command when stored items exist. The deploy command passes this comp to a
 * placement designator, and that is how the stored data reaches the rebuilt platform.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;
using UnityEngine;

namespace BuildingCapsule
{
    public class CompBuildingCapsule : ThingComp
    {
        private string customName;
        private string platformDefName;
        private PlatformStateData storedPlatformState;
        private List<BuildingData> storedBuildings = new List<BuildingData>();
        private List<RoofDef> storedRoofs = new List<RoofDef>();
        private List<TerrainDef> storedTerrains = new List<TerrainDef>();

        public CompProperties_BuildingCapsule Props => (CompProperties_BuildingCapsule)props;

        public string CustomName
        {
            get => customName;
            set => customName = value;
        }

        public string PlatformDefName
        {
            // A value set on this capsule wins. When none was set, the def's property value is
            // used, so capsules packed without one still name a platform def.
            get => platformDefName ?? Props?.platformDefName;
            set => platformDefName = value;
        }

        public List<BuildingData> StoredBuildings
        {
            get => storedBuildings;
            // Assigning null stores an empty list instead, so the getter returns a list after any
            // set.
            set => storedBuildings = value ?? new List<BuildingData>();
        }

        public PlatformStateData StoredPlatformState
        {
            get => storedPlatformState;
            set => storedPlatformState = value;
        }

        public List<RoofDef> StoredRoofs
        {
            get => storedRoofs;
            set => storedRoofs = value ?? new List<RoofDef>();
        }

        public List<TerrainDef> StoredTerrains
        {
            get => storedTerrains;
            set => storedTerrains = value ?? new List<TerrainDef>();
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref customName, "customName");
            Scribe_Values.Look(ref platformDefName, "platformDefName");
            // Building entries and the platform state are saved deep, so each writes its own
            // fields. Roofs and terrains are def lists saved in def mode.
            Scribe_Collections.Look(ref storedBuildings, "storedBuildings", LookMode.Deep);
            Scribe_Deep.Look(ref storedPlatformState, "storedPlatformState");
            Scribe_Collections.Look(ref storedRoofs, "storedRoofs", LookMode.Def);
            Scribe_Collections.Look(ref storedTerrains, "storedTerrains", LookMode.Def);
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            // Gizmos appear only while the capsule sits on the map, not while it is held or worn.
            if (!parent.Spawned)
                yield break;

            Command_Action renameCommand = new Command_Action();
            renameCommand.defaultLabel = "BuildingCapsule.CapsuleComp_RenameLabel".Translate();
            renameCommand.defaultDesc = "BuildingCapsule.CapsuleComp_RenameDesc".Translate();
            renameCommand.icon = ContentFinder<Texture2D>.Get("UI/Buttons/Rename", true);
            renameCommand.action = delegate
            {
                // The dialog gets the current name and the def label. Its callback writes the
                // chosen name straight into the saved field.
                Find.WindowStack.Add(new Dialog_RenamePlatform(customName, parent.def.label, delegate(string newName)
                {
                    customName = newName;
                }));
            };
            yield return renameCommand;

            Command_Action deployCommand = new Command_Action();
            deployCommand.defaultLabel = "BuildingCapsule.CapsuleComp_DeployLabel".Translate();
            deployCommand.defaultDesc = "BuildingCapsule.CapsuleComp_DeployDesc".Translate();
            deployCommand.icon = ContentFinder<Texture2D>.Get("UI/DeployCapsule", true);
            deployCommand.action = delegate
            {
                // The designator receives this comp so placement can read the stored data. The
                // second argument is left null.
                Designator_DeployPlatform designator = new Designator_DeployPlatform(this, null);
                Find.DesignatorManager.Select(designator);
            };
            yield return deployCommand;

            PlatformStateData stateData = StoredPlatformState;
            // Extraction is offered only when the state has at least one dropped item or any
            // storage entry with a non-empty item list. A null state or null lists count as empty.
            bool hasItems = stateData != null && (
                (stateData.droppedItems?.Count > 0) ||
                (stateData.storedStorageItems?.Any(s => s.items != null && s.items.Count > 0) == true)
            );

            if (hasItems)
            {
                Command_Action extractCommand = new Command_Action();
                extractCommand.defaultLabel = "BuildingCapsule.CapsuleComp_ExtractLabel".Translate();
                extractCommand.defaultDesc = "BuildingCapsule.CapsuleComp_ExtractDesc".Translate();
                extractCommand.icon = ContentFinder<Texture2D>.Get("UI/BuildingCapsule_Output", true);
                extractCommand.action = delegate
                {
                    Find.WindowStack.Add(new Dialog_ExtractItems(this));
                };
                yield return extractCommand;
            }
        }
    }
}
