/*
 * Drives a colonist through carrying a capsule to its deployment blueprint. Target A is the
 * blueprint and target B is the capsule, and both are reserved before any toil runs. In order, the
 * toils unforbid the capsule, walk to it (failing if it is lost or unreachable), pick it up, walk
 * to the blueprint, drop the capsule on the blueprint's cell behind a 60-tick progress bar, and
 * finally call the blueprint component's FinishDeploy and ResetJobCreated. Taking damage or a path
 * failure also calls ResetJobCreated. The targets are read through properties on every access, so
 * each check sees the current state.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
using Verse.AI;
namespace BuildingCapsule
{
    /// <summary>
    /// 負責將建築胶囊運送到藍圖並部署的任務驅動器
    /// </summary>
    public class JobDriver_DeliverCapsuleToBlueprint : JobDriver
    {
        // 放置時間
        // tick
        private const int PlaceTicks = 60;
        // 藍圖屬性
        private Blueprint_DeployPlatform Blueprint => (Blueprint_DeployPlatform)job.targetA.Thing;
        // 胶囊屬性
        private Thing Capsule => job.targetB.Thing;
        // 組件屬性
        private CompDeployPlatformBlueprint Comp => Blueprint?.GetComp<CompDeployPlatformBlueprint>();
        // 生成任務前預約
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // 藍圖或胶囊為null
            if (Blueprint == null || Capsule == null)
            {
                // A missing target logs a translated error and refuses the job, so no reservation
                // is attempted.
                Log.Error("BuildingCapsule.JobDriverHaul_LogBlueprintOrCapsuleNull".Translate());
                return false;
            }
            // 預約藍圖
            return pawn.Reserve(job.targetA, job, 1, -1, null, errorOnFailed) &&
                   // 預約胶囊
                   pawn.Reserve(job.targetB, job, 1, -1, null, errorOnFailed);
        }
        // 生成新任務Toils
        protected override IEnumerable<Toil> MakeNewToils()
        {
            // 失敗條件：被破壞或為null（針對Blueprint）
            this.FailOnDestroyedOrNull(TargetIndex.A);
            // 失敗條件：被破壞或為null（針對Capsule）
            this.FailOnDestroyedOrNull(TargetIndex.B);
            // 創建解除禁止Toil
            Toil unforbidToil = new Toil();
            // 設置初始化動作
            unforbidToil.initAction = delegate
            {
                // 檢查胶囊是否被禁止
                if (Capsule != null && Capsule.IsForbidden(Faction.OfPlayer))
                {
                    // 解除禁止
                    Capsule.SetForbidden(false, false);
                }
            };
            // 設置默認完成模式
            unforbidToil.defaultCompleteMode = ToilCompleteMode.Instant;
            // 返回解除禁止Toil
            yield return unforbidToil;
            // 移動到胶囊Toil
            Toil gotoToil = Toils_Goto.GotoThing(TargetIndex.B, PathEndMode.ClosestTouch, false);
            // 添加失敗條件
            gotoToil.AddFailCondition(delegate
            {
                // 檢查胶囊是否可訪問
                if (Capsule == null || Capsule.Destroyed || !Capsule.Spawned)
                {
                    // 記錄日誌
                    Log.Message("BuildingCapsule.JobDriverHaul_FailedCapsuleLost".Translate(pawn.Label));
                    // 返回true表示失敗
                    return true;
                }
                // 檢查是否可以到達
                if (!pawn.CanReach(Capsule, PathEndMode.ClosestTouch, Danger.Some))
                {
                    // 記錄日誌
                    Log.Message("BuildingCapsule.JobDriverHaul_FailedCannotReachCapsule".Translate(pawn.Label));
                    // 返回true表示失敗
                    return true;
                }
                // 返回false表示沒有失敗
                return false;
            });
            // 返回移動到胶囊Toil
            yield return gotoToil;
            // 開始搬運Toil
            yield return Toils_Haul.StartCarryThing(TargetIndex.B, false, false, false);
            // 移動到藍圖Toil
            Toil gotoBlueprintToil = Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch, false);
            // 添加失敗條件
            gotoBlueprintToil.AddFailCondition(delegate
            {
                // 檢查藍圖是否有效
                if (Blueprint == null || Blueprint.Destroyed)
                {
                    // 記錄日誌
                    Log.Message("BuildingCapsule.JobDriverHaul_FailedBlueprintLost".Translate(pawn.Label));
                    // 返回true表示失敗
                    return true;
                }
                // 檢查是否可以到達
                if (!pawn.CanReach(Blueprint, PathEndMode.Touch, Danger.Some))
                {
                    // 記錄日誌
                    Log.Message("BuildingCapsule.JobDriverHaul_FailedCannotReachBlueprint".Translate(pawn.Label));
                    // 返回true表示失敗
                    return true;
                }
                // 返回false表示沒有失敗
                return false;
            });
            // 返回移動到藍圖Toil
            yield return gotoBlueprintToil;
            // 胶囊放置Toil
            Toil placeToil = new Toil();
            // 設置初始化動作
            placeToil.initAction = delegate
            {
                // 檢查藍圖是否有效
                if (Blueprint == null || Blueprint.Destroyed || Comp == null) return;
                // 放下搬運的胶囊
                pawn.carryTracker.TryDropCarriedThing(Blueprint.Position, ThingPlaceMode.Direct, out Thing _);
            };
            // 完成條件：忙碌結束時完成
            placeToil.defaultCompleteMode = ToilCompleteMode.FinishedBusy;
            // 設置默認持續時間
            placeToil.defaultDuration = PlaceTicks;
            // 顯示進度條
            placeToil.WithProgressBarToilDelay(TargetIndex.A, false);
            // 返回放置Toil
            yield return placeToil;
            // 部署完成Toil
            Toil finishToil = new Toil();
            // 設置初始化動作
            finishToil.initAction = delegate
            {
                // Comp is read once into a local because the property looks the component up again
                // on every access. The capsule was dropped when the timed toil started, not here.
                CompDeployPlatformBlueprint comp = Comp;
                // The blueprint can be destroyed during the 60-tick wait; in that case, deployment
                // is skipped.
                if (comp != null && Blueprint != null && !Blueprint.Destroyed)
                {
                    // 完成部署
                    comp.FinishDeploy();
                    // 重置作業創建（以防重複生成任務）
                    comp.ResetJobCreated();
                }
            };
            // 設置默認完成模式
            finishToil.defaultCompleteMode = ToilCompleteMode.Instant;
            // 返回部署完成Toil
            yield return finishToil;
        }
        // 重置作業創建（當收到損害時）
        public override void Notify_DamageTaken(DamageInfo dinfo)
        {
            // 調用基類
            base.Notify_DamageTaken(dinfo);
            // 重置作業創建
            Comp?.ResetJobCreated();
        }
        // 重置作業創建（當路徑失敗時）
        public override void Notify_PatherFailed()
        {
            // 調用基類
            base.Notify_PatherFailed();
            // 重置作業創建
            Comp?.ResetJobCreated();
        }
    }
}
