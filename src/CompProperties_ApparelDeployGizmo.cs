/*
 * Binds these properties to CompApparelDeployGizmo, so defs listing them get that comp.
 */
using Verse;

namespace BuildingCapsule
{
    public class CompProperties_ApparelDeployGizmo : CompProperties
    {
        public CompProperties_ApparelDeployGizmo()
        {
            compClass = typeof(CompApparelDeployGizmo);
        }
    }
}
