/*
 * A saved snapshot of a platform's hit points, battery charge, fuel and switch state, plus lists
 * of stored items, dropped items and plants recorded by relative position. ExtractFrom reads the
 * values from a live platform, ApplyTo writes them onto a newly placed one, and ExposeData saves
 * and loads everything with the capsule. A new instance starts with three empty lists.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
namespace BuildingCapsule
{
    /// <summary>
    /// 平台狀態數據類
    /// </summary>
    public class PlatformStateData : IExposable
    {
        // 是否開啟
        public bool switchOn;
        // 生命值
        public int hitPoints;
        /// <summary>
        /// The absolute energy amount, which ApplyTo converts to a fraction of the new battery's
        /// maximum.
        /// </summary>
        public float storedEnergy;
        /// <summary>
        /// The fuel amount read from CompRefuelable.
        /// </summary>
        public float fuel;
        // 儲藏物品列表
        public List<StoredItemData> storedStorageItems = new List<StoredItemData>();
        // 掉落物品列表
        public List<DroppedItemData> droppedItems = new List<DroppedItemData>();
        // 植物列表
        public List<DroppedItemData> plants = new List<DroppedItemData>();
        /// <summary>
        /// 從平台提取狀態
        /// </summary>
        /// <param name="platform"></param>
        public void ExtractFrom(Thing platform)
        {
            // 平台為null
            if (platform == null) return;
            // Hit points are always copied; each component value is copied only when that
            // component exists, so fields for missing components keep their earlier values.
            hitPoints = platform.HitPoints;
            // 電力組件
            var power = platform.TryGetComp<CompPowerBattery>();
            if (power != null) storedEnergy = power.StoredEnergy;
            var refuel = platform.TryGetComp<CompRefuelable>();
            if (refuel != null) fuel = refuel.Fuel;
            // 開關組件
            var flickable = platform.TryGetComp<CompFlickable>();
            if (flickable != null) switchOn = flickable.SwitchIsOn;
        }
        /// <summary>
        /// 應用狀態到平台
        /// </summary>
        /// <param name="platform"></param>
        public void ApplyTo(Thing platform)
        {
            // A null platform leaves everything unchanged.
            if (platform == null) return;
            platform.HitPoints = hitPoints;
            var power = platform.TryGetComp<CompPowerBattery>();
            if (power != null)
            {
                // The charge is restored as a percentage: 300 stored with a maximum of 600 gives
                // 0.5. A maximum of 0 gives 0 instead of dividing by zero.
                float pct = power.Props.storedEnergyMax > 0 ? storedEnergy / power.Props.storedEnergyMax : 0f;
                power.SetStoredEnergyPct(pct);
            }
            var refuel = platform.TryGetComp<CompRefuelable>();
            // The building's starting fuel is used up first, and Refuel scales what it adds by the
            // difficulty's multiplier, so the saved amount is divided by it to come back as saved.
            if (refuel != null)
            {
                refuel.ConsumeFuel(refuel.Fuel);
                refuel.Refuel(fuel / refuel.Props.FuelMultiplierCurrentDifficulty);
            }
            var flickable = platform.TryGetComp<CompFlickable>();
            // DoFlick toggles the switch, so it is called only when the current state differs; one
            // toggle is then enough to match.
            if (flickable != null)
            {
                // 只在狀態不同時切換
                if (switchOn && !flickable.SwitchIsOn)
                    flickable.DoFlick();
                else if (!switchOn && flickable.SwitchIsOn)
                    flickable.DoFlick();
            }
        }
        /// <summary>
        /// 導出數據方法
        /// </summary>
        public void ExposeData()
        {
            // 保存存储的能量
            Scribe_Values.Look(ref storedEnergy, "storedEnergy", 0f);
            // 保存燃料
            Scribe_Values.Look(ref fuel, "fuel", 0f);
            // 保存开关状态
            Scribe_Values.Look(ref switchOn, "switchOn", false);
            // 保存生命值
            Scribe_Values.Look(ref hitPoints, "hitPoints", 100);
            // 保存储藏物品
            Scribe_Collections.Look(ref storedStorageItems, "storedStorageItems", LookMode.Deep);
            // 保存掉落物品
            Scribe_Collections.Look(ref droppedItems, "droppedItems", LookMode.Deep);
            // 保存植物
            Scribe_Collections.Look(ref plants, "plants", LookMode.Deep);
        }
    }
}
