using Verse;
namespace BuildingCapsule
{
    /// <summary>
    /// 胶囊投射物
    /// </summary>
    public class Projectile_Capsule : Projectile
    {
        // 命中時的邏輯
        protected override void Impact(Thing hitThing, bool blockedByShield = false)
        {
            // 销毁投射物
            this.Destroy(DestroyMode.Vanish);
        }
    }
}
