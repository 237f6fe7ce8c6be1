/*
 * A modal window that edits a platform's name and passes the result to a callback supplied by the
 * caller. The constructor stores the current name, seeds the edit buffer with it and fixes a
 * centered, fixed-size rectangle. WindowOnGUI gives keyboard focus to the named text field on the
 * first frame. DoWindowContents then draws the title, the hint, the text field and the Confirm,
 * Cancel and Clear buttons. Confirm, Enter and the accept key hand over the trimmed text, Clear
 * hands over an empty string, and Cancel or the close cross hand over nothing.
 */
using UnityEngine;
using Verse;
namespace BuildingCapsule
{
    public class Dialog_RenamePlatform : Window
    {
        // 輸入的當前名稱
        private string currentName;
        // 提議的名稱
        private string proposedName;
        /// <summary>
        /// Gets the trimmed text on Confirm, Enter or the accept key, and an empty string on Clear;
        /// the `?? ""` fallbacks mean it is never given null.
        /// </summary>
        private System.Action<string> onConfirm;
        /// <summary>
        /// The size is used both for the centered rectangle in the constructor and for InitialSize,
        /// so the two stay consistent.
        /// </summary>
        private const float WindowWidth = 420f;
        private const float WindowHeight = 260f;
        /// <summary>
        /// Resolved once from its translation key in the constructor.
        /// </summary>
        private string title;
        // 按鈕寬度
        private const float ButtonWidth = 120f;
        /// <summary>
        /// The base label passed in by the caller, used as an argument to both hint translations.
        /// </summary>
        private string baseLabel;
        // 按鈕間距 10
        private const float ButtonGap = 10f;
        // 是否已聚焦一次
        private bool focusedOnce;
        // 構造函數
        public Dialog_RenamePlatform(string currentName, string baseLabel, System.Action<string> onConfirm)
        {
            // 設置當前名稱
            this.currentName = currentName ?? "";
            // 提議名稱
            this.proposedName = this.currentName;
            // 設置確認回調
            this.onConfirm = onConfirm;
            // 窗口標題
            this.title = "BuildingCapsule.Dialog_Title".Translate();
            // 基礎標籤
            this.baseLabel = baseLabel;
            // 顯示關閉叉號
            this.doCloseX = true;
            // 不顯示關閉按鈕
            this.doCloseButton = false;
            // 吸收窗口周圍的輸入
            this.absorbInputAroundWindow = true;
            // 接受時不自動關閉
            this.closeOnAccept = false;
            // 點擊外部時不關閉
            this.closeOnClickedOutside = false;
            // 計算視窗位置（置中）
            float posX = (UI.screenWidth - WindowWidth) / 2f;
            // 設置垂直位置
            float posY = (UI.screenHeight - WindowHeight) / 2f;
            // Centers the window on the screen; for example, a 1920x1080 screen gives posX
            // (1920-420)/2 = 750 and posY (1080-260)/2 = 410.
            this.windowRect = new Rect(posX, posY, WindowWidth, WindowHeight);
        }
        /// <summary>
        /// This does not call the base method and closeOnAccept is false, so the window is closed
        /// explicitly here after the callback runs.
        /// </summary>
        public override void OnAcceptKeyPressed()
        {
            // 調用確認回調
            onConfirm?.Invoke(proposedName?.Trim() ?? "");
            // 關閉窗口
            this.Close();
        }
        // 初始大小屬性
        public override Vector2 InitialSize => new Vector2(WindowWidth, WindowHeight);
        // 窗口的GUI
        public override void WindowOnGUI()
        {
            // 調用基類
            base.WindowOnGUI();
            // 未聚焦一次
            if (!focusedOnce)
            {
                // 聚焦到輸入框
                GUI.FocusControl("RenameInput");
                // The flag limits the focus request to the first frame; without it, the text field
                // would take focus back on every repaint.
                focusedOnce = true;
            }
        }
        /// <summary>
        /// Lays out its rows top to bottom by advancing y: the title (40 high, +45), the hint (50
        /// high, +55), the text field (30 high, +40), then the buttons.
        /// </summary>
        public override void DoWindowContents(Rect inRect)
        {
            // 垂直位置
            float y = inRect.y;
            // 字體
            Text.Font = GameFont.Medium;
            // 繪製標題
            Widgets.Label(new Rect(inRect.x, y, inRect.width, 40f), title);
            // 恢復正常字體
            Text.Font = GameFont.Small;
            // 下移
            y += 45f;
            // 提示文字
            string hintText = "BuildingCapsule.Dialog_HintItem".Translate(baseLabel);
            // 檢查当前名称是否为空
            if (!currentName.NullOrEmpty())
                // 添加换行
                hintText += "\n" + "BuildingCapsule.Dialog_HintCurrentName".Translate(baseLabel, currentName);
            // 繪製提示文字
            Widgets.Label(new Rect(inRect.x, y, inRect.width, 50f), hintText);
            // 下移
            y += 55f;
            // 設置控件名稱
            GUI.SetNextControlName("RenameInput");
            // 輸入框位置
            Rect textFieldRect = new Rect(inRect.x, y, inRect.width - 20f, 30f);
            // 輸入框
            proposedName = Widgets.TextField(textFieldRect, proposedName);
            // The button row is centered: with inRect at x 0 and width 400, the center is 200, so
            // Confirm spans 75–195 and Cancel spans 205–325, a 10-unit gap; the full-width Clear
            // button sits 45 units below.
            y += 40f;
            // 計算按鈕位置
            Rect buttonRect = new Rect(inRect.x, y, inRect.width, 40f);
            // 確認按鈕X座標
            float confirmButtonX = buttonRect.center.x - ButtonWidth - 5f;
            // 確認按鈕
            Rect confirmButtonRect = new Rect(confirmButtonX, buttonRect.y, ButtonWidth, 35f);
            // 點擊確認按鈕
            if (Widgets.ButtonText(confirmButtonRect, "BuildingCapsule.Dialog_Confirm".Translate(), true, true, true, default))
            {
                // 調用確認回調
                onConfirm?.Invoke(proposedName?.Trim() ?? "");
                // 關閉窗口
                Close(true);
            }
            // 計算取消按鈕位置
            Rect cancelButtonRect = new Rect(confirmButtonX + ButtonWidth + ButtonGap, buttonRect.y, ButtonWidth, 35f);
            // 點擊取消按鈕
            if (Widgets.ButtonText(cancelButtonRect, "BuildingCapsule.Dialog_Cancel".Translate(), true, true, true, default))
            {
                // 關閉窗口
                Close();
            }
            // 計算清除按鈕位置
            Rect clearButtonRect = new Rect(inRect.x, y + 45f, inRect.width - 20f, 30f);
            // 點擊清除按鈕
            if (Widgets.ButtonText(clearButtonRect, "BuildingCapsule.Dialog_ClearName".Translate(), true, true, true, default))
            {
                // 清除名稱
                proposedName = "";
                // 回傳空名稱
                onConfirm?.Invoke("");
                // 關閉窗口
                Close();
            }
            // 當前事件是键盘事件
            if (Event.current.type == EventType.KeyDown &&
                // 按键是回车或小键盘回车
                (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter))
            {
                // Clears keyboard focus from the text field before the window closes.
                GUI.FocusControl(null);
                // Enter and keypad Enter are handled here as well as through OnAcceptKeyPressed,
                // each handing over the trimmed name.
                onConfirm?.Invoke(proposedName?.Trim() ?? "");
                Close();
                // Marks the key event as consumed so no other control processes the same Enter
                // press.
                Event.current.Use();
            }
        }
    }
}
