/*
 * Records one building for storage in a capsule: the Thing itself, its offset from the platform's
 * Position and its rotation. Deep saving keeps the despawned building across save and load.
 */
using Verse;

namespace BuildingCapsule
{
    /// <summary>
    /// 单个建筑的数据记录
    /// </summary>
    public class BuildingData : IExposable
    {
        /// <summary>
        /// 建筑实例（在Destroy之前保存引用）
        /// </summary>
        public Thing building;

        /// <summary>
        /// 相对于平台中心的偏移位置
        /// </summary>
        public IntVec3 relativePos;

        /// <summary>
        /// 建筑朝向
        /// </summary>
        public Rot4 rotation;

        /// <summary>
        /// 构造函数（用于序列化）
        /// </summary>
        public BuildingData()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public BuildingData(Thing building, IntVec3 platformOrigin)
        {
            this.building = building;
            // The offset is the absolute position minus the origin. For example, a building at
            // (12,0,8) with origin (10,0,5) stores (2,0,3), and adding that to a new Position
            // places it the same way.
            this.relativePos = building.Position - platformOrigin;
            this.rotation = building.Rotation;
        }

        public void ExposeData()
        {
            Scribe_Deep.Look(ref building, "building");
            Scribe_Values.Look(ref relativePos, "relativePos");
            Scribe_Values.Look(ref rotation, "rotation");
        }
    }
}
