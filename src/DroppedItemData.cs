using Verse;
namespace BuildingCapsule
{
    /// <summary>
    /// 掉落物品數據
    /// </summary>
    public class DroppedItemData : IExposable
    {
        // 相對位置
        public IntVec3 relativePos;
        // 掉落物品
        public Thing item;
        // 無參構造函數
        public DroppedItemData() { }
        // 帶參構造函數
        public DroppedItemData(Thing item, IntVec3 platformOrigin)
        {
            // 設置掉落物品
            this.item = item;
            // 計算相對位置
            this.relativePos = item.Position - platformOrigin;
        }
        // 導出數據方法
        public void ExposeData()
        {
            // 保存相對位置
            Scribe_Values.Look(ref relativePos, "relativePos");
            // 保存掉落物品
            Scribe_Deep.Look(ref item, "item");
        }
    }
}
