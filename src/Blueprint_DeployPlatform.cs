/*
 * Shows where a capsule will be redeployed, reading the capsule from its
 * CompDeployPlatformBlueprint to build its label, inspect text and commands. Its gizmo and its
 * right-click cancel option both destroy it with DestroyMode.Deconstruct, and every Destroy first
 * calls the comp's ResetJobCreated. The prioritize option checks that the chosen pawn can reach
 * and reserve both the capsule and the blueprint. CreateAndStartJob then reserves both and
 * force-starts a DeliverCapsuleToBlueprint job that targets the blueprint and the capsule.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace BuildingCapsule
{
    /// <summary>
    /// 部署蓝图类
    /// 继承ThingWithComps以支持自定义Gizmo
    /// </summary>
    public class Blueprint_DeployPlatform : ThingWithComps
    {
        /// <summary>
        /// 重写标签文本，显示将要部署的平台名称
        /// </summary>
        public override string Label
        {
            get
            {
                // The null-conditional lets a blueprint with no comp, or with a missing or
                // destroyed capsule, fall back to the generic label instead of throwing.
                var comp = GetComp<CompDeployPlatformBlueprint>();
                if (comp?.Capsule != null && !comp.Capsule.Destroyed)
                {
                    return "BuildingCapsule.Blueprint_LabelWithCapsule".Translate(comp.Capsule.Label);
                }
                return "BuildingCapsule.Blueprint_Label".Translate();
            }
        }

        /// <summary>
        /// 重写首字母大写的标签
        /// </summary>
        public override string LabelCap => Label.CapitalizeFirst();

        /// <summary>
        /// 获取检查界面显示的文本
        /// </summary>
        public override string GetInspectString()
        {
            // Uses the same live-capsule check as Label, so the label and the inspect text always
            // agree on whether a target exists.
            var comp = GetComp<CompDeployPlatformBlueprint>();
            if (comp?.Capsule != null && !comp.Capsule.Destroyed)
            {
                return "BuildingCapsule.Blueprint_InspectTarget".Translate(comp.Capsule.Label);
            }
            return "BuildingCapsule.Blueprint_InspectDefault".Translate();
        }

        /// <summary>
        /// 确保蓝图生成时正确初始化
        /// </summary>
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
        }

        /// <summary>
        /// 销毁时重置搬运标记
        /// </summary>
        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            // The comp may be absent, so the reset is guarded. Because it sits in Destroy, it runs
            // for both cancel actions as well as any other destroy call.
            var comp = GetComp<CompDeployPlatformBlueprint>();
            if (comp != null)
            {
                comp.ResetJobCreated();
            }
            base.Destroy(mode);
        }

        /// <summary>
        /// 添加Gizmo（左侧工具按钮）
        /// </summary>
        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }

            // Cancel destroys the blueprint in Deconstruct mode. Gizmos sharing groupKey 736 are
            // merged into one button when several blueprints are selected.
            Command_Action cancelButton = new Command_Action
            {
                defaultLabel = "BuildingCapsule.Blueprint_CancelGizmoLabel".Translate(),
                defaultDesc = "BuildingCapsule.Blueprint_CancelGizmoDesc".Translate(),
                icon = ContentFinder<Texture2D>.Get("UI/Designators/Cancel"),
                action = () =>
                {
                    Destroy(DestroyMode.Deconstruct);
                },
                hotKey = KeyBindingDefOf.Designator_Cancel, 
                groupKey = 736
            };

            yield return cancelButton;
        }

        /// <summary>
        /// 添加右键菜单选项
        /// </summary>
        public override IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn)
        {
            foreach (FloatMenuOption option in base.GetFloatMenuOptions(selPawn))
            {
                yield return option;
            }

            CompDeployPlatformBlueprint comp = GetComp<CompDeployPlatformBlueprint>();
            // Without a live capsule, the menu gets a single disabled entry (null action) and no
            // cancel option.
            if (comp?.Capsule == null || comp.Capsule.Destroyed)
            {
                yield return new FloatMenuOption(
                    "BuildingCapsule.Blueprint_CapsuleNotExist".Translate(),
                    null
                );
            }
            else
            {
                Thing capsule = comp.Capsule;
                
                // The capsule is checked with ClosestTouch and the blueprint with Touch, both
                // allowing Some danger. If either fails, the menu shows one disabled cannot-reach
                // entry instead of the prioritize option.
                bool canReachCapsule = selPawn.CanReach(
                    capsule, 
                    PathEndMode.ClosestTouch, 
                    Danger.Some
                );
                
                bool canReachBlueprint = selPawn.CanReach(
                    this, 
                    PathEndMode.Touch, 
                    Danger.Some
                );

                if (!canReachCapsule || !canReachBlueprint)
                {
                    yield return new FloatMenuOption(
                        "BuildingCapsule.Blueprint_CannotReach".Translate(),
                        null
                    );
                }
                else
                {
                    // The arguments are maxPawns 1, stackCount -1, no layer and
                    // ignoreOtherReservations true, the same values later passed to Reserve in
                    // CreateAndStartJob.
                    bool canReserveCapsule = selPawn.CanReserve(capsule, 1, -1, null, true);
                    bool canReserveBlueprint = selPawn.CanReserve(this, 1, -1, null, true);

                    if (canReserveCapsule && canReserveBlueprint)
                    {
                        yield return new FloatMenuOption(
                            "BuildingCapsule.Blueprint_Prioritize".Translate(),
                            () => CreateAndStartJob(selPawn, capsule, comp)
                        );
                    }
                    else
                    {
                        // The reason text joins the failing parts. When both fail it reads
                        // capsule-occupied + "、" + blueprint-occupied; when only one fails it has
                        // no separator.
                        string reason = "";
                        if (!canReserveCapsule)
                            reason += "BuildingCapsule.Blueprint_CapsuleOccupied".Translate();
                        if (!canReserveBlueprint)
                            reason += (reason.Length > 0 ? "、" : "") +
                                      "BuildingCapsule.Blueprint_BlueprintOccupied".Translate();

                        yield return new FloatMenuOption(
                            "BuildingCapsule.Blueprint_PrioritizeReason".Translate(reason),
                            null
                        );
                    }
                }

                // Cancel is offered whenever the capsule exists, whatever the reach or reservation
                // result.
                yield return new FloatMenuOption(
                    "BuildingCapsule.Blueprint_CancelFloatMenu".Translate(),
                    () => Destroy(DestroyMode.Deconstruct)
                );
            }
        }

        /// <summary>
        /// 创建并启动搬运任务（从右键菜单调用）
        /// </summary>
        private void CreateAndStartJob(Pawn pawn, Thing capsule, CompDeployPlatformBlueprint comp)
        {
            // The job def is looked up by name on each call; a null result logs an error and
            // starts nothing.
            JobDef deliverJobDef = DefDatabase<JobDef>.GetNamed("DeliverCapsuleToBlueprint");
            if (deliverJobDef == null)
            {
                Log.Error("BuildingCapsule.Blueprint_JobDefNotFound".Translate());
                return;
            }

            // TargetA is the blueprint and TargetB the capsule.
            Job job = JobMaker.MakeJob(deliverJobDef, this, capsule);
            job.count = 1;
            job.haulMode = HaulMode.ToContainer;

            // Both targets are reserved for this job before it starts, so other pawns see them as
            // taken.
            pawn.Reserve(this, job, 1, -1, null, true);
            pawn.Reserve(capsule, job, 1, -1, null, true);

            // InterruptForced ends the pawn's current job so that the delivery begins at once.
            pawn.jobs.StartJob(job, JobCondition.InterruptForced);

            // Once the job has started, the comp gets the same reset that Destroy performs.
            comp.ResetJobCreated();
        }
    }
}
