/*
 * Binds these properties to CompBuildingCapsule and supplies the fallback platform def name, which
 * defaults to the small platform.
 */
using Verse;

namespace BuildingCapsule
{
    public class CompProperties_BuildingCapsule : CompProperties
    {
        public string platformDefName = "Construction_Platform_S";

        public CompProperties_BuildingCapsule()
        {
            compClass = typeof(CompBuildingCapsule);
        }
    }
}
