/*
 * The wearable capsule item. Its label adds the custom name and the count of contained buildings
 * from CompBuildingCapsule. When a pawn who is neither downed nor dead wears it, it offers a throw
 * command that selects a deploy designator, plus an extract command when the saved state holds
 * items. Its right-click menu searches the map for the blueprint whose component points at this
 * capsule and offers to haul the capsule there with the DeliverCapsuleToBlueprint job, or shows a
 * disabled reason. It also offers extraction.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
using Verse.AI;
using UnityEngine;
namespace BuildingCapsule
{
    /// <summary>
    /// 建筑胶囊 Thing 类
    /// </summary>
    public class Thing_BuildingCapsule : Apparel
    {
        // 标签
        public override string Label
        {
            // For example, a custom name gives the two-argument name translation, and three stored
            // buildings then append the count suffix with 3; with neither, the plain def label is
            // returned.
            get
            {
                // 建筑胶囊组件
                var comp = this.GetComp<CompBuildingCapsule>();
                // 基础标签
                string baseLabel = def.label;
                // 如果有自定义名称
                if (comp != null && !comp.CustomName.NullOrEmpty())
                    // 使用自定义名称
                    baseLabel = "BuildingCapsule.Capsule_LabelWithCustomName".Translate(def.label, comp.CustomName);
                // 获取建筑数量
                int buildingCount = 0;
                // 如果有储存建筑
                if (comp?.StoredBuildings != null)
                    // 计算数量
                    buildingCount = comp.StoredBuildings.Count;
                // 如果有建筑
                if (buildingCount > 0)
                    // 添加建筑数量标签
                    baseLabel += "BuildingCapsule.Capsule_LabelContainedBuildings".Translate(buildingCount);
                // 返回基础标签
                return baseLabel;
            }
        }
        // 穿戴物件的 Gizmo
        public override IEnumerable<Gizmo> GetWornGizmos()
        {
            // 遍历基础 Gizmo
            foreach (var gizmo in base.GetWornGizmos())
            {
                // 返回基础 Gizmo
                yield return gizmo;
            }
            // The wearer is captured in a local so the throw delegate uses the pawn present when
            // the gizmo was built.
            Pawn wearer = Wearer;
            // A downed or dead wearer, or no wearer at all, gets only the base gizmos.
            if (wearer == null || wearer.Downed || wearer.Dead) yield break;
            CompBuildingCapsule comp = this.GetComp<CompBuildingCapsule>();
            if (comp == null) yield break;
            // 投掷胶囊命令
            yield return new Command_Action
            {
                // 默认标签
                defaultLabel = "BuildingCapsule.Capsule_ThrowGizmoLabel".Translate(),
                // 默认描述
                defaultDesc = "BuildingCapsule.Capsule_ThrowGizmoDesc".Translate(),
                // 图标
                icon = ContentFinder<Texture2D>.Get("UI/DeployCapsule"),
                action = delegate
                {
                    // The designator receives both the capsule component and the throwing pawn.
                    var designator = new Designator_DeployPlatform(comp, wearer);
                    // 选择指示器
                    Find.DesignatorManager.Select(designator);
                },
                // 热键
                hotKey = KeyBindingDefOf.Misc1
            };
            // The items test is true when droppedItems is non-empty or any storage cell holds at
            // least one thing. A null list makes `?.Count > 0` false, and plants are not counted.
            PlatformStateData stateData = comp.StoredPlatformState;
            // 是否有物品
            bool hasItems = stateData != null && (stateData.droppedItems?.Count > 0 ||
                           (stateData.storedStorageItems != null && stateData.storedStorageItems.Any(s => s.items?.Count > 0)));
            // 提取物品
            if (hasItems)
            {
                yield return new Command_Action
                {
                    defaultLabel = "BuildingCapsule.CapsuleComp_ExtractLabel".Translate(),
                    defaultDesc = "BuildingCapsule.CapsuleComp_ExtractDesc".Translate(),
                    icon = ContentFinder<Texture2D>.Get("UI/BuildingCapsule_Output"),
                    action = delegate
                    {
                        // The dialog works on the capsule component directly.
                        Find.WindowStack.Add(new Dialog_ExtractItems(comp));
                    }
                };
            }
        }
        /// <summary>
        /// The options appear in this order: the base options, then a haul option or a disabled
        /// reason, then extraction when there are items.
        /// </summary>
        public override IEnumerable<FloatMenuOption> GetFloatMenuOptions
        (Pawn selPawn)
        {
            foreach (var option in base.GetFloatMenuOptions(selPawn))
            {
                yield return option;
            }
            // A null component affects only the extract option further down.
            var myComp = this.GetComp<CompBuildingCapsule>();
            // GetNamed with true logs an error when the def is missing and returns null, which the
            // next check turns into no extra options.
            ThingDef bpDef = DefDatabase<ThingDef>.GetNamed("Blueprint_DeployPlatform", true);
            // 藍圖定義為null
            if (bpDef == null) yield break;
            // 尋找匹配此胶囊的藍圖
            Blueprint_DeployPlatform targetBlueprint = null;
            // 地圖上的所有Thing
            foreach (var t in Map.listerThings.ThingsOfDef(bpDef))
            {
                // 藍圖組件
                var bpComp = (t as ThingWithComps)?.GetComp<CompDeployPlatformBlueprint>();
                // 如果藍圖不為null且胶囊是當前胶囊
                if (bpComp?.Capsule == this)
                {
                    // 轉換為藍圖
                    targetBlueprint = t as Blueprint_DeployPlatform;
                    // The first blueprint whose component references this capsule is used.
                    break;
                }
            }
            // 藍圖為null
            if (targetBlueprint == null)
            {
                // An option with a null action is shown disabled, so this only tells the player
                // that no linked blueprint exists.
                yield return new FloatMenuOption("BuildingCapsule.Capsule_FloatMenuNoBlueprint".Translate(), null);
            }
            else
            {
                // 檢查是否可以到達胶囊
                bool canReachCapsule = selPawn.CanReach(this, PathEndMode.ClosestTouch, Danger.Some);
                // 檢查是否可以到達藍圖
                bool canReachBlueprint = selPawn.CanReach(targetBlueprint, PathEndMode.Touch, Danger.Some);
                // 檢查是否可以預約兩者
                if (canReachCapsule && canReachBlueprint &&
                                        selPawn.CanReserve(this) &&
                                        selPawn.CanReserve(targetBlueprint))
                {
                    // Offered only when the pawn can reach and reserve both the capsule and the
                    // blueprint.
                    yield return new FloatMenuOption("BuildingCapsule.Capsule_FloatMenuHaul".Translate(), () =>
                    {
                        // 創建運送任務
                        CompDeployPlatformBlueprint bpComp = targetBlueprint.GetComp<CompDeployPlatformBlueprint>();
                        JobDef jobDef = DefDatabase<JobDef>.GetNamed("DeliverCapsuleToBlueprint");
                        // A missing job def turns the click into a no-op.
                        if (jobDef == null) return;
                        // The target order matches the job driver: A is the blueprint and B is
                        // this capsule.
                        Job carryJob = JobMaker.MakeJob(jobDef, targetBlueprint, this);
                        // Exactly one capsule is carried.
                        carryJob.count = 1;
                        // 設置搬運模式
                        carryJob.haulMode = HaulMode.ToCellStorage;
                        // 預約兩者
                        selPawn.Reserve(targetBlueprint, carryJob);
                        // Both things are reserved with this job before it starts, and the job is
                        // started with a forced interruption of the pawn's current job.
                        selPawn.Reserve(this, carryJob);
                        // 開始任務
                        selPawn.jobs.StartJob(carryJob, JobCondition.InterruptForced, null,
                            false, true, null, null, false, false, null, false, true, false);
                        // 重置作業創建
                        bpComp?.ResetJobCreated();
                    });
                }
                // 無法到達
                else
                {
                    // Shown disabled when reach or reservation fails for either target.
                    yield return new FloatMenuOption
                    (
                        "BuildingCapsule.Capsule_FloatMenuCannotReach".Translate(),
                        null
                    );
                }
            }
            if (myComp != null)
            {
                PlatformStateData stateData = myComp.StoredPlatformState;
                // The same item test as the worn gizmo: dropped items or any non-empty storage
                // cell; plants are ignored.
                bool hasItems = stateData != null && (stateData.droppedItems?.Count > 0 ||
                                (stateData.storedStorageItems != null && stateData.storedStorageItems.Any(s => s.items?.Count > 0)));
                if (hasItems)
                {
                    yield return new FloatMenuOption
                    (
                        "BuildingCapsule.CapsuleComp_ExtractLabel".Translate(),
                        () => { Find.WindowStack.Add(new Dialog_ExtractItems(myComp)); }
                    );
                }
            }
        }
    }
}
