/*
 * Adds a deploy button to a worn capsule. The button appears only when the parent is a
 * Thing_BuildingCapsule with a CompBuildingCapsule, worn by a player-faction pawn that is neither
 * downed nor dead. Pressing it selects a Designator_DeployPlatform built from that comp and the
 * wearer, so the player then picks the placement.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using UnityEngine;
using Verse.AI;

namespace BuildingCapsule
{
    public class CompApparelDeployGizmo : ThingComp
    {
        // 这是胶囊Comp
        private Thing_BuildingCapsule Capsule => this.parent as Thing_BuildingCapsule;

        public override IEnumerable<Gizmo> CompGetWornGizmosExtra()
        {
            foreach (Gizmo gizmo in base.CompGetWornGizmosExtra())
            {
                yield return gizmo;
            }

            if (Capsule == null)
                yield break;

            // 如果胶囊没有穿在小人身上，不需要提供这个部署Giz
            Pawn wearer = Capsule.Wearer;
            if (wearer == null)
                yield break;

            if (wearer.Faction != Faction.OfPlayer)
                yield break;

            if (wearer.Downed || wearer.Dead) yield break;

            var capsuleComp = Capsule.GetComp<CompBuildingCapsule>();
            if (capsuleComp == null)
                yield break;

            Command_Action deployCommand = new Command_Action();
            deployCommand.defaultLabel = "BuildingCapsule.ApparelGizmo_DeployLabel".Translate();
            deployCommand.defaultDesc = "BuildingCapsule.ApparelGizmo_DeployDesc".Translate();
            deployCommand.icon = ContentFinder<Texture2D>.Get("UI/DeployCapsule");
            // The comp and the wearer are captured when the gizmo is built, so the designator uses
            // that same wearer even if the selection changes later.
            deployCommand.action = delegate
            {

                Designator_DeployPlatform designator = new Designator_DeployPlatform(capsuleComp, wearer);
                Find.DesignatorManager.Select(designator);
            };
            deployCommand.hotKey = KeyBindingDefOf.Misc1;

            yield return deployCommand;
        }
    }
}
