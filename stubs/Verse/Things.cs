// Stand-in for the game's things: plain objects on a map's cells, with comps, stacks and factions.
using System.Collections.Generic;

namespace Verse
{
    public class Thing
    {
        static int nextID = 1;
        public ThingDef def;
        public int thingIDNumber = nextID++;
        public int stackCount = 1;
        public IntVec3 positionInt = IntVec3.Invalid;
        public Rot4 rotationInt;
        public Map mapInt;
        public bool destroyed;
        public ThingDef stuffInt;
        public Faction factionInt;
        public bool forbidden;
        // Moving a spawned thing moves it in the map's thing grid too.
        public IntVec3 Position
        {
            get => positionInt;
            set
            {
                mapInt?.thingGrid.Deregister(this);
                positionInt = value;
                mapInt?.thingGrid.Register(this);
            }
        }
        public Rot4 Rotation { get => rotationInt; set => rotationInt = value; }
        public Map Map => mapInt;
        // A worn item is held where its wearer is.
        public Map MapHeld => Spawned ? Map : (this as Apparel)?.Wearer?.Map;
        public IntVec3 PositionHeld => Spawned ? Position : (this as Apparel)?.Wearer?.Position ?? Position;
        public bool Destroyed => destroyed;
        public bool Spawned => mapInt != null;
        public int HitPoints { get; set; }
        public ThingDef Stuff => stuffInt;
        public Faction Faction => factionInt;

        public virtual string Label => stackCount > 1 ? $"{def.label} x{stackCount}" : def.label;
        public virtual string LabelCap => Label.CapitalizeFirst();
        public virtual string GetInspectString() => "";
        // Saves what a thing is; on loading, the ID lets references find it, and later things get higher IDs.
        public virtual void ExposeData()
        {
            Scribe_Values.Look(ref thingIDNumber, "id");
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
            Scribe_Values.Look(ref positionInt, "pos", IntVec3.Invalid);
            Scribe_Values.Look(ref rotationInt, "rot");
            Scribe_Values.Look(ref forbidden, "forbidden");
            int hitPoints = HitPoints;
            Scribe_Values.Look(ref hitPoints, "hitPoints");
            HitPoints = hitPoints;
            // Only the player's faction survives a save here, since any other faction loads as
            // null; the game saves the faction by reference.
            bool player = factionInt == Faction.OfPlayer;
            Scribe_Values.Look(ref player, "player");
            factionInt = player ? Faction.OfPlayer : null;
            if (Scribe.mode != LoadSaveMode.LoadingVars) return;
            Scribe.things[thingIDNumber] = this;
            nextID = System.Math.Max(nextID, thingIDNumber + 1);
        }
        public virtual void PostMake() { HitPoints = def.maxHitPoints; }
        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            mapInt = map;
            map.Register(this);
        }
        public virtual void Tick() { }
        public virtual void TickRare() { }
        public void DeSpawn()
        {
            mapInt?.Deregister(this);
            mapInt = null;
        }
        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (destroyed) return;
            mapInt?.reservationManager.ReleaseAllOn(this);
            if (Spawned) DeSpawn();
            destroyed = true;
        }
        public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }
        public virtual IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn) { yield break; }
        public Thing SplitOff(int count)
        {
            if (count >= stackCount)
            {
                if (Spawned) DeSpawn();
                return this;
            }
            Thing piece = ThingMaker.MakeThing(def, Stuff);
            piece.stackCount = count;
            stackCount -= count;
            return piece;
        }
        public void SetFaction(Faction newFaction) => factionInt = newFaction;
        /// <summary>
        /// The faction argument is ignored, so a forbidden thing counts as forbidden for everyone,
        /// unlike the game, where only the player's faction sees forbidden things.
        /// </summary>
        public bool IsForbidden(Faction faction) => forbidden;
        public void SetForbidden(bool value, bool warnOnFail = true) => forbidden = value;
        /// <summary>
        /// The rect starts at Position and ignores rotation, whereas the game centres a multi-cell
        /// thing on its position and turns its size with its rotation.
        /// </summary>
        public CellRect OccupiedRect() => new CellRect(Position.x, Position.z, def.Size.x, def.Size.z);
        public virtual T TryGetComp<T>() where T : ThingComp => null;
        public override string ToString() => def?.defName + thingIDNumber;
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();
        public T GetComp<T>() where T : ThingComp
        {
            foreach (ThingComp c in comps)
                if (c is T t) return t;
            return null;
        }
        public override T TryGetComp<T>() => GetComp<T>();
        public override void ExposeData()
        {
            base.ExposeData();
            foreach (ThingComp c in comps) c.PostExposeData();
        }
        public override void TickRare()
        {
            foreach (ThingComp c in comps) c.CompTickRare();
        }
        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (ThingComp c in comps)
                foreach (Gizmo g in c.CompGetGizmosExtra()) yield return g;
        }
        public void Draw()
        {
            foreach (ThingComp c in comps) c.PostDraw();
        }
    }

    public class Building : ThingWithComps { }

    public class SlotGroup
    {
        public Building_Storage parent;
        public IEnumerable<Thing> HeldThings
        {
            get
            {
                foreach (IntVec3 c in parent.AllSlotCellsList())
                    foreach (Thing t in parent.Map.thingGrid.ThingsListAt(c).ToArray())
                        if (t.def.category == ThingCategory.Item) yield return t;
            }
        }
    }

    public class Building_Storage : Building
    {
        public SlotGroup slotGroup;
        public Building_Storage() { slotGroup = new SlotGroup { parent = this }; }
        public List<IntVec3> AllSlotCellsList() => new List<IntVec3>(this.OccupiedRect().Cells);
    }

    public class MinifiedThing : ThingWithComps { }

    public class Apparel : ThingWithComps
    {
        public Pawn wearer;
        public Pawn Wearer => wearer;
        // A worn item's commands come from its comps' worn gizmos, not their regular ones.
        public virtual IEnumerable<Gizmo> GetWornGizmos()
        {
            foreach (ThingComp c in comps)
                foreach (Gizmo g in c.CompGetWornGizmosExtra()) yield return g;
        }
    }

    public class Faction
    {
        public static Faction OfPlayer { get; } = new Faction();
    }
}
