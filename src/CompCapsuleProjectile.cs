/*
 * Carries a packed platform's buildings, roofs, name and platform def on a thrown capsule. Deploy
 * spawns that platform at the given cell and then restores the stored name, buildings and roofs
 * onto it.
 */
using Verse;
using System.Collections.Generic;

namespace BuildingCapsule
{
    public class CompCapsuleProjectile : ThingComp
    {
        public List<BuildingData> storedBuildings = new List<BuildingData>();
        public List<RoofDef> storedRoofs = new List<RoofDef>();
        public string customName;
        public ThingDef platformDef;
        public string platformDefName;

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Collections.Look(ref storedBuildings, "storedBuildings", LookMode.Deep);
            Scribe_Collections.Look(ref storedRoofs, "storedRoofs", LookMode.Def);
            Scribe_Values.Look(ref customName, "customName");
            Scribe_Defs.Look(ref platformDef, "platformDef");
            Scribe_Values.Look(ref platformDefName, "platformDefName");
        }

        public void Deploy(IntVec3 pos, Map map)
        {
            // The def is resolved in order: a saved def, then the def name, then the small
            // platform def as a last resort.
            if (platformDef == null && !platformDefName.NullOrEmpty())
                platformDef = DefDatabase<ThingDef>.GetNamed(platformDefName, true);

            if (platformDef == null)
                platformDef = DefDatabase<ThingDef>.GetNamed("Construction_Platform_S", true);

            if (platformDef == null || map == null)
                return;

            Thing result = ThingMaker.MakeThing(platformDef);
            GenSpawn.Spawn(result, pos, map);

            // Restoration runs only when the spawned thing is a Building_Platform; any other def
            // is spawned bare. Null or empty lists are skipped, so a capsule with no buildings
            // yields an empty platform.
            if (result is Building_Platform platform)
            {
                if (!customName.NullOrEmpty())
                    platform.CustomName = customName;

                if (storedBuildings != null && storedBuildings.Count > 0)
                    platform.RestoreBuildingsFromData(storedBuildings);

                if (storedRoofs != null && storedRoofs.Count > 0)
                    platform.RestoreRoofFromData(storedRoofs);
            }
        }
    }
}
