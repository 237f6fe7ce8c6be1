using RimWorld;
using System.Collections.Generic;
using Verse;
using Verse.AI;
namespace BuildingCapsule
{
    /// <summary>
    /// 投掷胶囊并部署到藍圖的驅動程式
    /// </summary>
    public class JobDriver_ThrowCapsuleAtBlueprint : JobDriver
    {
        // 藍圖屬性
        private Blueprint_DeployPlatform Blueprint => (Blueprint_DeployPlatform)job.targetA.Thing;
        // 組件屬性
        private CompDeployPlatformBlueprint Comp => Blueprint?.GetComp<CompDeployPlatformBlueprint>();
        // 生成任務前預約
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // 藍圖為null
            if (Blueprint == null) return false;
            // 預約藍圖
            return pawn.Reserve(job.targetA, job, 1, -1, null, errorOnFailed);
        }
        // 生成新任務Toils
        protected override IEnumerable<Toil> MakeNewToils()
        {
            // 如果部署組件為null
            if (Comp == null) yield break;
            // 失敗條件：被破壞或為null
            this.FailOnDestroyedOrNull(TargetIndex.A);
            // 移動到藍圖
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch, false);
            // 部署Toil
            Toil deployToil = new Toil();
            // 設置初始化動作
            deployToil.initAction = delegate
            {
                // 直接部署
                DirectDeploy();
            };
            // 設置默認完成模式
            deployToil.defaultCompleteMode = ToilCompleteMode.Instant;
            // 返回部署Toil
            yield return deployToil;
        }
        // 直接部署
        private void DirectDeploy()
        {
            // 藍圖或部署組件為null
            if (Blueprint == null || Blueprint.Destroyed || Comp == null) return;
            // 胶囊Thing引用
            Thing capsule = Comp.Capsule;
            // 胶囊引用為null
            if (capsule == null) return;
            // 轉換為帶組件的Thing
            ThingWithComps capsuleWithComps = capsule as ThingWithComps;
            // 檢查轉換結果
            if (capsuleWithComps == null) return;
            // 取得建築胶囊組件
            CompBuildingCapsule capsuleComp = capsuleWithComps.GetComp<CompBuildingCapsule>();
            // 檢查是否為null
            if (capsuleComp == null) return;
            // 如果是穿戴的服裝
            if (capsule is Apparel apparel)
            {
                // 取得穿戴者
                Pawn wearer = apparel.Wearer;
                // 如果穿戴者不為null
                if (wearer != null)
                {
                    // 从穿戴者身上移除
                    wearer.apparel.Remove(apparel);
                }
            }
            // 销毁胶囊
            capsule.Destroy(DestroyMode.Vanish);
            // 记录日志
            Log.Message("BuildingCapsule.JobDriverThrow_LogDeploying".Translate(pawn.Label));
            // 完成部署
            Comp.FinishDeploy();
        }
    }
}
