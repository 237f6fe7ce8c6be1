// Stand-in for the game's value types (cells, rotations, rectangles) and enums used by the mod.
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public struct IntVec3 : System.IEquatable<IntVec3>
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static IntVec3 Invalid => new IntVec3(-1000, -1000, -1000);
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public bool Equals(IntVec3 o) => this == o;
        public override bool Equals(object o) => o is IntVec3 v && this == v;
        public override int GetHashCode() => (x * 397) ^ (z * 7919) ^ y;
        public override string ToString() => $"({x}, {y}, {z})";
        public bool InBounds(Map map) => map != null && x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
        public List<Thing> GetThingList(Map map) => map.thingGrid.ThingsListAt(this);
        public RoofDef GetRoof(Map map) => map.roofGrid.RoofAt(this);
        public TerrainDef GetTerrain(Map map) => map.terrainGrid.TerrainAt(this);
        /// <summary>
        /// The height is the layer's enum value itself, while the game works out a separate
        /// altitude from the layer.
        /// </summary>
        public Vector3 ToVector3ShiftedWithAltitude(AltitudeLayer layer) => new Vector3(x + 0.5f, (float)layer, z + 0.5f);
        public int DistanceToSquared(IntVec3 o) => (x - o.x) * (x - o.x) + (z - o.z) * (z - o.z);
    }

    public struct Rot4
    {
        public int AsInt;
        public static Rot4 North => new Rot4 { AsInt = 0 };
        public override string ToString() => AsInt.ToString();
    }

    public struct CellRect
    {
        public int minX, minZ, width, height;
        public CellRect(int minX, int minZ, int width, int height)
        {
            this.minX = minX; this.minZ = minZ; this.width = width; this.height = height;
        }
        public IEnumerable<IntVec3> Cells
        {
            get
            {
                for (int z = minZ; z < minZ + height; z++)
                    for (int x = minX; x < minX + width; x++)
                        yield return new IntVec3(x, 0, z);
            }
        }
    }

    public struct TargetInfo
    {
        public IntVec3 Cell;
        public Map Map;
        public TargetInfo(IntVec3 cell, Map map) { Cell = cell; Map = map; }
    }

    public struct DamageInfo
    {
        public float Amount;
    }

    public enum DestroyMode { Vanish, Deconstruct }
    public enum ThingCategory { None, Pawn, Item, Building, Plant, Projectile, Ethereal }
    public enum AltitudeLayer { Floor = 1, Item = 5, Building = 8, Pawn = 10, MetaOverlays = 20 }
    public enum ThingPlaceMode { Direct, Near }
    public enum LookMode { Value, Deep, Def, Reference }
}
