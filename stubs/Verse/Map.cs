// Stand-in for the game's map: a rectangle of cells with a thing grid, roof grid, terrain grid and lister by def.
using System.Collections.Generic;
using Verse.AI;

namespace Verse
{
    public class Map
    {
        public IntVec3 Size;
        public RoofGrid roofGrid;
        public TerrainGrid terrainGrid;
        public ThingGrid thingGrid;
        public ListerThings listerThings = new ListerThings();
        public ReservationManager reservationManager = new ReservationManager();
        public MapPawns mapPawns = new MapPawns();
        public readonly List<Thing> spawned = new List<Thing>();
        public int ticksGame;

        public Map(int sizeX, int sizeZ)
        {
            Size = new IntVec3(sizeX, 1, sizeZ);
            roofGrid = new RoofGrid(this);
            terrainGrid = new TerrainGrid(this);
            thingGrid = new ThingGrid(this);
        }

        public int CellIndex(IntVec3 c) => c.z * Size.x + c.x;

        public void Register(Thing t)
        {
            spawned.Add(t);
            listerThings.Add(t);
            thingGrid.Register(t);
            if (t is Pawn p) mapPawns.pawns.Add(p);
        }

        public void Deregister(Thing t)
        {
            spawned.Remove(t);
            listerThings.Remove(t);
            thingGrid.Deregister(t);
            if (t is Pawn p) mapPawns.pawns.Remove(p);
        }

        // A map's save beside its things: the default terrain, and each cell's roof and terrain.
        public void ExposeData()
        {
            Scribe_Defs.Look(ref terrainGrid.defaultTerrain, "defaultTerrain");
            roofGrid.ExposeData();
            terrainGrid.ExposeData();
        }

        // One game tick: the normal tickers tick, and every 250th tick the rare tickers tick.
        public void Tick()
        {
            ticksGame++;
            foreach (Thing t in spawned.ToArray())
            {
                if (t.Destroyed || t.Map != this) continue;
                // Every rare ticker ticks on the same tick here, where the game spreads rare
                // tickers over the 250 ticks between their turns.
                if (t.def.tickerType == TickerType.Normal) t.Tick();
                else if (t.def.tickerType == TickerType.Rare && ticksGame % 250 == 0) t.TickRare();
            }
        }
    }

    public class RoofGrid
    {
        readonly Map map;
        readonly RoofDef[] roofs;
        public RoofGrid(Map map) { this.map = map; roofs = new RoofDef[map.Size.x * map.Size.z]; }
        public RoofDef RoofAt(IntVec3 c) => roofs[map.CellIndex(c)];
        public void SetRoof(IntVec3 c, RoofDef def) => roofs[map.CellIndex(c)] = def;
        public void ExposeData() => Scribe.LookArray(roofs, "roofs");
    }

    public class TerrainGrid
    {
        readonly Map map;
        readonly TerrainDef[] top, under;
        public TerrainDef defaultTerrain;
        public TerrainGrid(Map map)
        {
            this.map = map;
            top = new TerrainDef[map.Size.x * map.Size.z];
            under = new TerrainDef[top.Length];
        }
        public TerrainDef TerrainAt(IntVec3 c) => top[map.CellIndex(c)] ?? defaultTerrain;
        public TerrainDef UnderTerrainAt(IntVec3 c) => under[map.CellIndex(c)];
        public void ExposeData()
        {
            Scribe.LookArray(top, "terrains");
            Scribe.LookArray(under, "underTerrains");
        }
        // Laying a floor keeps what was there as the under-terrain; removing it brings that back.
        public void SetTerrain(IntVec3 c, TerrainDef def)
        {
            int i = map.CellIndex(c);
            if (def == under[i]) { top[i] = def; under[i] = null; return; }
            if (under[i] == null) under[i] = TerrainAt(c);
            top[i] = def;
        }
    }

    public class ThingGrid
    {
        readonly Map map;
        readonly List<Thing>[] lists;
        public ThingGrid(Map map)
        {
            this.map = map;
            lists = new List<Thing>[map.Size.x * map.Size.z];
            for (int i = 0; i < lists.Length; i++) lists[i] = new List<Thing>();
        }
        public List<Thing> ThingsListAt(IntVec3 c) => lists[map.CellIndex(c)];
        public void Register(Thing t)
        {
            foreach (IntVec3 c in t.OccupiedRect().Cells)
                if (c.InBounds(map)) ThingsListAt(c).Add(t);
        }
        public void Deregister(Thing t)
        {
            foreach (IntVec3 c in t.OccupiedRect().Cells)
                if (c.InBounds(map)) ThingsListAt(c).Remove(t);
        }
    }

    public class ListerThings
    {
        readonly Dictionary<ThingDef, List<Thing>> byDef = new Dictionary<ThingDef, List<Thing>>();
        public List<Thing> ThingsOfDef(ThingDef def) =>
            def != null && byDef.TryGetValue(def, out var l) ? l : new List<Thing>();
        public void Add(Thing t)
        {
            if (!byDef.TryGetValue(t.def, out var l)) byDef[t.def] = l = new List<Thing>();
            l.Add(t);
        }
        public void Remove(Thing t) { if (byDef.TryGetValue(t.def, out var l)) l.Remove(t); }
    }

    public class MapPawns
    {
        public readonly List<Pawn> pawns = new List<Pawn>();
        public IEnumerable<Pawn> FreeColonistsSpawned
        {
            get
            {
                // Yields any non-prisoner pawn of the player's faction, with no check that it is
                // humanlike, which the game's free colonists must be.
                foreach (Pawn p in pawns)
                    if (p.Faction == Faction.OfPlayer && !p.IsPrisoner) yield return p;
            }
        }
    }
}
