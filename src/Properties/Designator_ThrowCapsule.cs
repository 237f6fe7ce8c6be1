/*
 * Declares an empty internal class that has no members or behavior.
 */
using RimWorld;
using Verse;

namespace BuildingCapsule.Properties
{
	internal class Designator_ThrowCapsule
	{
	}
}
