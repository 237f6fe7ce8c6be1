/*
 * The contents of one storage cell: its position relative to the platform origin and the things on
 * it, saved deeply with the capsule.
 */
using System.Collections.Generic;
using Verse;
namespace BuildingCapsule
{
    /// <summary>
    /// 存储物品数据（单个格子）
    /// </summary>
    public class StoredItemData : IExposable
    {
        // 相对位置
        public IntVec3 relativePos;
        // 物品列表
        public List<Thing> items = new List<Thing>();
        // 无参构造函数
        public StoredItemData() { }
        // 带参构造函数
        public StoredItemData(IntVec3 relativePos, List<Thing> items)
        {
            this.relativePos = relativePos;
            // The caller's list is kept by reference, not copied, so later changes to it show up
            // here.
            this.items = items;
        }
        // 导出数据方法
        public void ExposeData()
        {
            // 保存相对位置
            Scribe_Values.Look(ref relativePos, "relativePos");
            // 保存物品列表
            Scribe_Collections.Look(ref items, "items", LookMode.Deep);
        }
    }
}
