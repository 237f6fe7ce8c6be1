/*
 * Binds these properties to CompCapsuleProjectile, so defs listing them attach that comp.
 */
using Verse;

namespace BuildingCapsule
{
    public class CompProperties_CapsuleProjectile : CompProperties
    {
        public CompProperties_CapsuleProjectile()
        {
            compClass = typeof(CompCapsuleProjectile);
        }
    }
}
