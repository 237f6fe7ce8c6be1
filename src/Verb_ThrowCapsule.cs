/*
 * Replaces the projectile launch: a throw spawns a deployment blueprint at the target cell and
 * links it to the capsule. A missing caster, map, in-bounds cell, capsule thing, capsule component
 * or blueprint def makes the cast return false. The blueprint component receives the capsule,
 * stored buildings, roofs, custom name, cell and platform def name, plus the thrower. One charge
 * of the reloadable component is then used. The base launch is never called, so no projectile is
 * fired from here.
 */
using RimWorld;
using Verse;
namespace BuildingCapsule
{
    /// <summary>
    /// 投法Verb - 投掷胶囊并在目标位置生成部署藍圖
    /// </summary>
    public class Verb_ThrowCapsule : Verb_LaunchProjectile
    {
        // 重写TryCastShot方法来直接生成藍圖
        protected override bool TryCastShot()
        {
            // Each false return reports that the shot did not happen.
            Pawn caster = CasterPawn;
            // caster 為null或 currentTarget 為null
            if (caster == null || currentTarget == (Thing)null) return false;
            Map map = caster.Map;
            // map 為null
            if (map == null) return false;
            // 目标位置
            IntVec3 targetCell = currentTarget.Cell;
            // 目标位置不在地图边界内
            if (!targetCell.InBounds(map)) return false;
            // 胶囊 Thing 引用
            Thing_BuildingCapsule capsuleThing = EquipmentSource as Thing_BuildingCapsule;
            // capsuleThing 为null
            if (capsuleThing == null) return false;
            // 取得建筑胶囊组件
            CompBuildingCapsule capsuleComp = capsuleThing.GetComp<CompBuildingCapsule>();
            // capsuleComp 为null
            if (capsuleComp == null) return false;
            // 藍圖定義
            ThingDef bpDef = DefDatabase<ThingDef>.GetNamed("Blueprint_DeployPlatform", true);
            // bpDef 為null
            if (bpDef == null) return false;
            // 藍圖Thing引用
            Thing blueprintThing = ThingMaker.MakeThing(bpDef);
            // 生成藍圖
            GenSpawn.Spawn(blueprintThing, targetCell, map);
            // 藍圖屬性
            Blueprint_DeployPlatform blueprint = blueprintThing as Blueprint_DeployPlatform;
            // 初始化藍圖組件的資料（傳遞胶囊和狀態）
            if (blueprint != null)
            {
                // Initialization happens only when the spawned thing is a Blueprint_DeployPlatform
                // that has the component.
                CompDeployPlatformBlueprint bpComp = blueprint.GetComp<CompDeployPlatformBlueprint>();
                if (bpComp != null)
                {
                    // 初始化建築胶囊
                    bpComp.Init(capsuleThing, capsuleComp.StoredBuildings, capsuleComp.StoredRoofs, capsuleComp.CustomName, targetCell, capsuleComp.PlatformDefName);
                    // 設置投掷者資訊
                    bpComp.SetThrower(caster);
                }
            }
            // 使用一次（計算使用次數）
            EquipmentSource?.GetComp<CompApparelReloadable>()?.UsedOnce();
            // Reports success once the blueprint has been spawned.
            return true;
        }
    }
}
