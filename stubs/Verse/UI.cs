// Stand-in for the game's UI: windows on a stack, immediate-mode widgets, gizmos, float menu options and designators.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public static class UI
    {
        public static int screenWidth = 1920, screenHeight = 1080;
        public static IntVec3 mouseCell;
        public static IntVec3 MouseCell() => mouseCell;
    }

    public static class GenUI
    {
        public static int CurrentAdjustmentMultiplier() => 1;
    }

    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font { get; set; }
    }

    // One control drawn in a frame: "label", "button" or "field", with its text.
    public class Widget
    {
        public string kind, text;
        public override string ToString() => kind + ":" + text;
    }

    // Immediate-mode widgets: each frame records what it draws, in order, so a driver can see it; the
    // button at clickAt reports a click and the field at typeAt returns typed, as set from the last frame.
    public static class Widgets
    {
        public static readonly List<Widget> Drawn = new List<Widget>();
        public static int clickAt = -1, typeAt = -1;
        public static string typed;
        static int Draw(string kind, string text)
        {
            Drawn.Add(new Widget { kind = kind, text = text });
            return Drawn.Count - 1;
        }
        public static void Label(Rect rect, string label) => Draw("label", label);
        public static bool ButtonText(Rect rect, string label, bool drawBackground = true, bool doMouseoverSound = true, bool active = true, object anchor = null) => Draw("button", label) == clickAt && active;
        public static string TextField(Rect rect, string text) => Draw("field", text) == typeAt ? typed : text;
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect) { }
        public static void EndScrollView() { }
        public static void DrawAltRect(Rect rect) { }
    }

    public abstract class Window
    {
        public bool doCloseX, doCloseButton, absorbInputAroundWindow, closeOnAccept, closeOnClickedOutside;
        public Rect windowRect;
        public WindowStack stack;
        public Window(object layer = null) { }
        public virtual Vector2 InitialSize => new Vector2(500f, 500f);
        public abstract void DoWindowContents(Rect inRect);
        public virtual void OnAcceptKeyPressed() => Close();
        // Draws the contents, then the close cross as a button labelled "X".
        public virtual void WindowOnGUI()
        {
            DoWindowContents(new Rect(0f, 0f, windowRect.width, windowRect.height));
            if (doCloseX && Widgets.ButtonText(new Rect(windowRect.width - 18f, 0f, 18f, 18f), "X"))
                Close();
        }
        public void Close(bool doCloseSound = true) => stack?.Windows.Remove(this);
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();
        public void Add(Window w)
        {
            Vector2 size = w.InitialSize;
            w.windowRect = new Rect((UI.screenWidth - size.x) / 2f, (UI.screenHeight - size.y) / 2f, size.x, size.y);
            w.stack = this;
            Windows.Add(w);
        }

        // One frame: every open window draws with the given key event (or none); returns what was drawn,
        // and the pending click, typing and key are used up.
        public List<Widget> WindowStackOnGUI(Event input = null)
        {
            Widgets.Drawn.Clear();
            Event.current = input ?? new Event();
            foreach (Window w in Windows.ToArray()) w.WindowOnGUI();
            Widgets.clickAt = Widgets.typeAt = -1;
            Event.current = new Event();
            return new List<Widget>(Widgets.Drawn);
        }

        // The accept key goes to the topmost window.
        public void AcceptKeyPressed()
        {
            if (Windows.Count > 0) Windows[Windows.Count - 1].OnAcceptKeyPressed();
        }
    }

    public class Gizmo { }

    public class Command_Action : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Texture2D icon;
        public Action action;
        public KeyBindingDef hotKey;
        public int groupKey;
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;
        public FloatMenuOption(string label, Action action) { Label = label; this.action = action; }
        public bool Disabled => action == null;
    }

    public struct AcceptanceReport
    {
        public string Reason;
        public bool Accepted { get; private set; }
        public static AcceptanceReport WasAccepted => new AcceptanceReport { Accepted = true };
        public static implicit operator AcceptanceReport(bool b) => new AcceptanceReport { Accepted = b };
        public static implicit operator AcceptanceReport(string s) => new AcceptanceReport { Reason = s };
    }

    public abstract class Designator
    {
        public Texture2D icon;
        public string defaultLabel, defaultDesc;
        public virtual int DraggableDimensions => 0;
        public virtual bool DragDrawMeasurements => false;
        protected virtual DesignationDef Designation => null;
        public virtual AcceptanceReport CanDesignateCell(IntVec3 c) => false;
        public virtual void DesignateSingleCell(IntVec3 c) { }
        public virtual void SelectedUpdate() { }
    }

    public class DesignatorManager
    {
        public Designator SelectedDesignator { get; private set; }
        public void Select(Designator d) => SelectedDesignator = d;
        public void Deselect() => SelectedDesignator = null;
    }

    public class GraphicData
    {
        public string texPath;
        public Graphic Graphic { get; } = new Graphic();
    }

    public class Graphic
    {
        public Graphic GetColoredVersion(Shader shader, Color color, Color colorTwo) => this;
        public void DrawFromDef(Vector3 loc, Rot4 rot, ThingDef thingDef, float extraRotation) { }
    }
}
