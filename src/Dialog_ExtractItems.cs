/*
 * Shows a window listing the items held in a capsule's stored platform state, taken from both its
 * dropped items and its storage building contents. Items are merged into one row per def plus
 * stuff, each showing its total stack count. The player sets a per-row amount with buttons or a
 * text field. On confirm, that amount is removed from the state, dropped items first and then
 * storage entries, splitting stacks where needed, and the result is placed near the capsule's
 * position. The rows are then rebuilt from the reduced state, and the previously chosen amounts
 * are carried over, clamped to the new totals.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace BuildingCapsule;

/// <summary>
/// 存储物品取出对话框
///
/// 列出所有存储物品（名称 + 图标 + 数量），玩家通过加减按钮调整取出数量。
/// 取出的物品会在所属物体位置附近掉落。
/// </summary>
public class Dialog_ExtractItems : Window
{
    private CompBuildingCapsule capsuleComp;
    private Map map;
    private IntVec3 dropPosition;

    private List<ItemDisplayGroup> displayGroups = new List<ItemDisplayGroup>();

    private Vector2 scrollPosition = Vector2.zero;

    // 尺寸常量
    private const float WindowWidth = 520f;
    private const float WindowHeight = 550f;
    private const float ButtonWidth = 110f;
    private const float ListHeight = 350f;
    private const float ItemRowHeight = 40f;
    private const float AdjustBtnWidth = 24f;
    private const float InputBoxWidth = 44f;
    private const float AdjustTotalWidth = 160f; // << < [input] > >> = 24+2+24+2+44+2+24+2+24 = 148，留余量
    private const float AdjustBtnGap = 2f;

    public override Vector2 InitialSize => new Vector2(WindowWidth, WindowHeight);

    public Dialog_ExtractItems(CompBuildingCapsule comp) : base(null)
    {
        this.capsuleComp = comp;
        // The map and drop cell are captured once here (a worn capsule's are its wearer's); if the
        // capsule later moves, extracted items still land at this original cell.
        this.map = comp.parent.MapHeld;
        this.dropPosition = comp.parent.PositionHeld;

        this.doCloseX = true;
        this.doCloseButton = false;
        this.absorbInputAroundWindow = true;
        this.closeOnAccept = false;
        this.closeOnClickedOutside = true;

        // The window is centered on screen using the fixed 520x550 size.
        float x = (UI.screenWidth - WindowWidth) / 2f;
        float y = (UI.screenHeight - WindowHeight) / 2f;
        this.windowRect = new Rect(x, y, WindowWidth, WindowHeight);

        BuildDisplayGroups();
    }

    /// <summary>
    /// 统计所有存储物品（按 def + stuff 分组合并）
    /// </summary>
    private void BuildDisplayGroups()
    {
        // 保存旧的取出计数（按 def+stuff 键），供重建后恢复
        var savedAmounts = new Dictionary<string, int>();
        if (displayGroups != null)
        {
            foreach (var old in displayGroups)
            {
                if (old.extractAmount > 0)
                {
                    // Only non-zero amounts are kept, keyed by UniqueKey, so they can be restored
                    // after a rebuild. For example, choosing 30 of 50 and then extracting leaves a
                    // total of 20, so that row reopens with 20 selected.
                    savedAmounts[old.UniqueKey] = old.extractAmount;
                }
            }
        }

        displayGroups.Clear();
        var state = capsuleComp.StoredPlatformState;
        // With no stored state the list stays empty, and the window shows its "no items" message.
        if (state == null)
            return;

        // 收集所有物品 Thing
        var allThings = new List<Thing>();

        // 1) 掉落物
        if (state.droppedItems != null)
        {
            foreach (var d in state.droppedItems)
            {
                // Items that are null or already destroyed are never counted or shown.
                if (d.item != null && !d.item.Destroyed)
                    allThings.Add(d.item);
            }
        }

        // 2) StorageBuilding 存储的物品
        if (state.storedStorageItems != null)
        {
            foreach (var s in state.storedStorageItems)
            {
                if (s.items != null)
                {
                    foreach (var t in s.items)
                    {
                        if (t != null && !t.Destroyed)
                            allThings.Add(t);
                    }
                }
            }
        }

        // 按 def + stuff 分组
        var grouped = allThings.GroupBy(t => new { defName = t.def.defName, stuffDefName = t.Stuff?.defName ?? "" });
        displayGroups = grouped.Select(g =>
        {
            var first = g.First();
            string label;
            // Stackable defs are labeled by def name plus stuff; the others take the label of the
            // group's first thing, so the other things in that group are shown under that same
            // label.
            if (first.def.stackLimit > 1)
            {
                // 可堆叠物品：显示名称，有材料时带材料
                label = first.def.LabelCap;
                if (first.Stuff != null)
                {
                    label = $"{first.def.label}（{first.Stuff.LabelAsStuff}）";
                }
            }
            else
            {
                // 不可堆叠物品：使用 LabelCap
                label = first.LabelCap;
            }

            var displayGroup = new ItemDisplayGroup
            {
                label = label,
                def = first.def,
                totalCount = g.Sum(t => t.stackCount),
                items = g.ToList(),
                extractAmount = 0,
                editBuffer = "0"
            };

            // 恢复之前取出计数
            string key = first.def.defName + "_" + (first.Stuff?.defName);
            if (savedAmounts.TryGetValue(key, out int savedAmount))
            {
                displayGroup.extractAmount = Mathf.Min(savedAmount, displayGroup.totalCount);
                displayGroup.editBuffer = displayGroup.extractAmount.ToString();
            }

            return displayGroup;
        }).OrderBy(g => g.label).ToList();
    }

    public override void DoWindowContents(Rect inRect)
    {
        float curY = inRect.y;

        // 标题
        Text.Font = GameFont.Medium;
        Widgets.Label(new Rect(inRect.x, curY, inRect.width, 35f), "BuildingCapsule.DialogExtract_Title".Translate());
        Text.Font = GameFont.Small;
        curY += 40f;

        if (displayGroups.Count == 0)
        {
            Widgets.Label(new Rect(inRect.x, curY, inRect.width, 30f), "BuildingCapsule.DialogExtract_NoItems".Translate());
            curY += 50f;
            DrawCloseButton(inRect, curY);
            return;
        }

        // 物品列表
        Rect listOuterRect = new Rect(inRect.x, curY, inRect.width - 16f, ListHeight);
        // The content height is rows times 40; for example, 12 rows give 480, which exceeds the
        // 350 viewport and so scrolls. The 16 px subtracted leaves room for the scrollbar.
        Rect contentRect = new Rect(0f, 0f, listOuterRect.width - 16f, displayGroups.Count * ItemRowHeight);
        Widgets.BeginScrollView(listOuterRect, ref scrollPosition, contentRect);

        float rowY = 0f;
        for (int i = 0; i < displayGroups.Count; i++)
        {
            var group = displayGroups[i];
            Rect rowRect = new Rect(0f, rowY, contentRect.width, ItemRowHeight);

            // 交替底色
            if (i % 2 == 0)
                Widgets.DrawAltRect(rowRect);

            // 物品图标
            Rect iconRect = new Rect(rowRect.x + 4f, rowRect.y + 6f, 28f, 28f);
            if (group.def.uiIcon != null)
                GUI.DrawTexture(iconRect, group.def.uiIcon, ScaleMode.ScaleToFit);

            // 名称 + 数量（左侧）
            Rect nameRect = new Rect(iconRect.xMax + 6f, rowRect.y, contentRect.width - AdjustTotalWidth - iconRect.width - 30f, rowRect.height);
            Widgets.Label(nameRect, $"{group.label} x{group.totalCount}");

            DrawAdjustmentButtons(rowRect, group);

            rowY += ItemRowHeight;
        }

        Widgets.EndScrollView();
        curY += ListHeight + 10f;

        // 取出汇总
        int totalSelected = displayGroups.Sum(g => g.extractAmount);
        if (totalSelected > 0)
        {
            Rect summaryRect = new Rect(inRect.x, curY, inRect.width, 22f);
            Widgets.Label(summaryRect, "BuildingCapsule.DialogExtract_Summary".Translate(totalSelected));
            // AdjustBtnWidth (24) is reused here only as vertical spacing after the summary line.
            curY += AdjustBtnWidth;
        }

        // 底部按钮
        DrawButtons(inRect, curY);
    }

    /// <summary>
    /// 绘制行内的 [<<] [<] [数量输入框] [>] [>>] 调整按钮
    /// </summary>
    private void DrawAdjustmentButtons(Rect rowRect, ItemDisplayGroup group)
    {
        // The button style depends on the row's total count, not on the def's stack limit, so a
        // row whose total is 1 gets the simple two-button layout.
        bool stackable = group.totalCount > 1;
        float startX = rowRect.xMax - AdjustTotalWidth - 8f;
        // This centers the 24 px buttons in the 40 px row: (40 - 24) / 2 = 8.
        float btnY = rowRect.y + (rowRect.height - AdjustBtnWidth) / 2f;

        if (stackable)
        {
            float x = startX;

            // <<（归零）
            Rect btnZeroRect = new Rect(x, btnY, AdjustBtnWidth, AdjustBtnWidth);
            if (Widgets.ButtonText(btnZeroRect, "<<"))
            {
                group.extractAmount = 0;
                group.editBuffer = "0";
            }
            x += AdjustBtnWidth + AdjustBtnGap;

            // <（减少）
            Rect btnLeftRect = new Rect(x, btnY, AdjustBtnWidth, AdjustBtnWidth);
            if (Widgets.ButtonText(btnLeftRect, "<"))
            {
                // The step size comes from the game's adjustment multiplier, which changes with
                // held modifier keys; the result is floored at 0.
                int multiplier = GenUI.CurrentAdjustmentMultiplier();
                group.extractAmount = Mathf.Max(0, group.extractAmount - multiplier);
                group.editBuffer = group.extractAmount.ToString();
            }
            x += AdjustBtnWidth + AdjustBtnGap;

            // 输入框
            Rect inputRect = new Rect(x, btnY, InputBoxWidth, AdjustBtnWidth);
            // The text buffer is kept apart from the amount, so partial or invalid text stays
            // visible while the amount keeps its last valid value. Typing 999 with a total of 50
            // sets the amount to 50 but still shows "999".
            string newBuffer = Widgets.TextField(inputRect, group.editBuffer);
            if (newBuffer != group.editBuffer)
            {
                group.editBuffer = newBuffer;
                if (int.TryParse(group.editBuffer, out int val))
                    group.extractAmount = Mathf.Clamp(val, 0, group.totalCount);
            }
            x += InputBoxWidth + AdjustBtnGap;

            // >（增加）
            Rect btnRightRect = new Rect(x, btnY, AdjustBtnWidth, AdjustBtnWidth);
            if (Widgets.ButtonText(btnRightRect, ">"))
            {
                int multiplier = GenUI.CurrentAdjustmentMultiplier();
                // The increase is capped at the row total, mirroring the floor of 0 on the
                // decrease.
                group.extractAmount = Mathf.Min(group.totalCount, group.extractAmount + multiplier);
                group.editBuffer = group.extractAmount.ToString();
            }
            x += AdjustBtnWidth + AdjustBtnGap;

            // >>（全选）
            Rect btnMaxRect = new Rect(x, btnY, AdjustBtnWidth, AdjustBtnWidth);
            if (Widgets.ButtonText(btnMaxRect, ">>"))
            {
                group.extractAmount = group.totalCount;
                group.editBuffer = group.totalCount.ToString();
            }
        }
        else
        {
            // 不可堆叠物品：仅显示 0/1 切换（< =0 =1 >，稍宽一点的按钮）
            float toggleBtnWidth = 50f;
            float x = startX;

            Rect btnZeroRect = new Rect(x, btnY, toggleBtnWidth, AdjustBtnWidth);
            if (Widgets.ButtonText(btnZeroRect, "<"))
            {
                group.extractAmount = 0;
                group.editBuffer = "0";
            }
            x += toggleBtnWidth + AdjustBtnGap;

            Rect inputRect = new Rect(x, btnY, InputBoxWidth, AdjustBtnWidth);
            string newBuffer = Widgets.TextField(inputRect, group.editBuffer);
            if (newBuffer != group.editBuffer)
            {
                group.editBuffer = newBuffer;
                if (int.TryParse(group.editBuffer, out int val))
                    group.extractAmount = Mathf.Clamp(val, 0, group.totalCount);
            }
            x += InputBoxWidth + AdjustBtnGap;

            Rect btnOneRect = new Rect(x, btnY, toggleBtnWidth, AdjustBtnWidth);
            if (Widgets.ButtonText(btnOneRect, ">"))
            {
                group.extractAmount = 1;
                group.editBuffer = "1";
            }
        }
    }

    private void DrawButtons(Rect inRect, float curY)
    {
        // The buttons sit near the window bottom unless the content above already extends past
        // that point.
        float buttonY = Mathf.Max(curY, inRect.yMax - 40f);
        float centerX = inRect.center.x;

        // 确认按钮
        Rect confirmRect = new Rect(centerX - ButtonWidth - 10f, buttonY, ButtonWidth, 35f);
        int totalSelected = displayGroups.Sum(g => g.extractAmount);
        if (Widgets.ButtonText(confirmRect, "BuildingCapsule.DialogExtract_Confirm".Translate()))
        {
            // Confirming with nothing selected just closes the window; a real extraction leaves
            // the window open and refreshes the list.
            if (totalSelected > 0)
                ExecuteExtraction();
            else
                Close();
        }

        // 取消按钮
        Rect cancelRect = new Rect(centerX + 10f, buttonY, ButtonWidth, 35f);
        if (Widgets.ButtonText(cancelRect, "BuildingCapsule.DialogExtract_Cancel".Translate()))
        {
            Close();
        }
    }

    private void DrawCloseButton(Rect inRect, float curY)
    {
        // The offset of 55 is half of ButtonWidth (110), which centers the single button.
        Rect closeRect = new Rect(inRect.center.x - 55f, curY, ButtonWidth, 35f);
        if (Widgets.ButtonText(closeRect, "BuildingCapsule.DialogExtract_Close".Translate()))
        {
            Close();
        }
    }

    /// <summary>
    /// 执行取出：从状态数据中移除指定数量的物品并生成实体掉落。
    /// 优先移除掉落物（Ground 物品）。
    /// </summary>
    private void ExecuteExtraction()
    {
        if (map == null || capsuleComp == null)
            return;

        var state = capsuleComp.StoredPlatformState;
        if (state == null)
            return;

        foreach (var group in displayGroups)
        {
            if (group.extractAmount <= 0)
                continue;

            // 过滤已失效的物品
            var groupItems = group.items.Where(t => t != null && !t.Destroyed).ToList();
            // The request is capped by what is still present; for example, wanting 40 when only 25
            // remain extracts 25.
            int remaining = Mathf.Min(group.extractAmount, groupItems.Sum(t => t.stackCount));
            var extractedThings = new List<Thing>();
            // Matching below compares def and stuff against the state lists themselves, using the
            // stuff of the group's first item.
            ThingDef groupStuff = group.items.FirstOrDefault()?.Stuff;

            // 先从掉落物中扣除
            if (remaining > 0 && state.droppedItems != null)
            {
                // The loop runs backwards, so RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = state.droppedItems.Count - 1; i >= 0 && remaining > 0; i--)
                {
                    var d = state.droppedItems[i];
                    if (d.item == null || d.item.Destroyed)
                        continue;
                    if (d.item.def != group.def || d.item.Stuff != groupStuff)
                        continue;

                    int toRemove = d.item.stackCount;
                    // A stack that fits in the remaining amount moves whole and leaves the state
                    // list. Otherwise only the remainder is split off; for example, needing 30
                    // from a stack of 50 takes 30 and leaves 20 in place.
                    if (toRemove <= remaining)
                    {
                        extractedThings.Add(d.item);
                        remaining -= toRemove;
                        state.droppedItems.RemoveAt(i);
                    }
                    else
                    {
                        // 分离出部分堆叠
                        Thing split = d.item.SplitOff(remaining);
                        if (split != null)
                            extractedThings.Add(split);
                        remaining = 0;
                    }
                }
            }

            // 再从 StorageBuilding 存储中扣除
            if (remaining > 0 && state.storedStorageItems != null)
            {
                foreach (var storedEntry in state.storedStorageItems)
                {
                    if (remaining <= 0)
                        break;
                    if (storedEntry.items == null)
                        continue;

                    // This uses the same backwards walk and whole-or-split rule as the dropped
                    // items, applied inside each storage entry.
                    for (int i = storedEntry.items.Count - 1; i >= 0 && remaining > 0; i--)
                    {
                        var t = storedEntry.items[i];
                        if (t == null || t.Destroyed)
                            continue;
                        if (t.def != group.def || t.Stuff != groupStuff)
                            continue;

                        int toRemove = t.stackCount;
                        if (toRemove <= remaining)
                        {
                            extractedThings.Add(t);
                            remaining -= toRemove;
                            storedEntry.items.RemoveAt(i);
                        }
                        else
                        {
                            Thing split = t.SplitOff(remaining);
                            if (split != null)
                                extractedThings.Add(split);
                            remaining = 0;
                        }
                    }
                }
            }

            // 移除空的 StoredItemData
            if (state.storedStorageItems != null)
                state.storedStorageItems.RemoveAll(s => s.items == null || s.items.Count == 0);

            // 生成掉落物
            foreach (var thing in extractedThings)
            {
                if (thing == null || thing.Destroyed)
                    continue;
                // Placement uses the cell near dropPosition, and the returned success value is not
                // checked.
                GenPlace.TryPlaceThing(thing, dropPosition, map, ThingPlaceMode.Near);
            }
        }

        // 重建显示列表
        BuildDisplayGroups();
    }
}

/// <summary>
/// 物品显示分组 —— 按 def + stuff 合并，用于对话框列表
/// </summary>
public class ItemDisplayGroup
{
    public string label;
    public ThingDef def;
    public int totalCount;
    /// <summary>
    /// These are the things merged into this row; extraction filters them again before using them.
    /// </summary>
    public List<Thing> items;
    /// <summary>
    /// Kept between 0 and totalCount by the buttons and the text clamp.
    /// </summary>
    public int extractAmount;

    /// <summary>编辑框临时字符串（用于处理用户输入中间态）</summary>
    public string editBuffer;

    /// <summary>
    /// 唯一键标识：def.defName + stuff.defName。
    /// 用于跨 BuildDisplayGroups() 调用时保留玩家已选的 extractAmount。
    /// </summary>
    public string UniqueKey => def.defName + "_" + items.FirstOrDefault()?.Stuff?.defName;
}
