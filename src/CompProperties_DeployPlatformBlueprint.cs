/*
 * Binds these properties to CompDeployPlatformBlueprint, so defs listing them attach that comp.
 */
using Verse;

namespace BuildingCapsule
{
    public class CompProperties_DeployPlatformBlueprint : CompProperties
    {
        public CompProperties_DeployPlatformBlueprint()
        {
            compClass = typeof(CompDeployPlatformBlueprint);
        }
    }
}
