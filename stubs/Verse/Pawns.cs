// Stand-in for the game's pawns, projectiles and verbs: a colonist who wears apparel, carries one thing and runs jobs.
using System.Collections.Generic;
using Verse.AI;

namespace Verse
{
    public class Pawn : ThingWithComps
    {
        public string name;
        public bool downed, dead, prisoner, drafted;
        public bool canManipulate = true;
        public JobTracker jobs;
        public ApparelTracker apparel;
        public HealthTracker health;
        public CarryTracker carryTracker;
        public Pawn()
        {
            jobs = new JobTracker(this);
            apparel = new ApparelTracker(this);
            health = new HealthTracker { capacities = new CapacityTracker { pawn = this } };
            carryTracker = new CarryTracker(this);
        }
        public override string Label => name ?? def.label;
        public bool Downed => downed;
        public bool Dead => dead;
        public bool IsPrisoner => prisoner;
        public bool Drafted => drafted;
        public Job CurJob => jobs.curJob;
        public override void Tick() => jobs.JobTrackerTick();
        // A pawn's save holds its name and, deep, what it wears.
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref name, "name");
            List<Apparel> worn = apparel.WornApparel;
            Scribe_Collections.Look(ref worn, "apparel", LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.LoadingVars && worn != null)
                foreach (Apparel ap in worn) apparel.Wear(ap);
        }
    }

    public class ApparelTracker
    {
        readonly Pawn pawn;
        readonly List<Apparel> worn = new List<Apparel>();
        public ApparelTracker(Pawn pawn) { this.pawn = pawn; }
        public List<Apparel> WornApparel => worn;
        public void Wear(Apparel ap)
        {
            if (ap.Spawned) ap.DeSpawn();
            ap.wearer = pawn;
            worn.Add(ap);
        }
        public void Remove(Apparel ap)
        {
            worn.Remove(ap);
            ap.wearer = null;
        }
    }

    public class HealthTracker { public CapacityTracker capacities; }

    public class CapacityTracker
    {
        public Pawn pawn;
        /// <summary>
        /// The requested capacity is ignored: any capacity counts as available while canManipulate
        /// is set and the pawn is alive, unlike the game, which checks the level of the named
        /// capacity.
        /// </summary>
        public bool CapableOf(PawnCapacityDef capacity) => pawn.canManipulate && !pawn.Dead;
    }

    public class CarryTracker
    {
        readonly Pawn pawn;
        public Thing CarriedThing;
        public CarryTracker(Pawn pawn) { this.pawn = pawn; }
        public bool TryStartCarry(Thing t)
        {
            if (CarriedThing != null) return false;
            if (t.Spawned) t.DeSpawn();
            CarriedThing = t;
            return true;
        }
        public bool TryDropCarriedThing(IntVec3 dropLoc, ThingPlaceMode mode, out Thing resultingThing)
        {
            resultingThing = CarriedThing;
            if (CarriedThing == null) return false;
            CarriedThing = null;
            return GenPlace.TryPlaceThing(resultingThing, dropLoc, pawn.Map, mode);
        }
    }

    public class Projectile : ThingWithComps
    {
        public Thing launcher;
        public IntVec3 destination;
        public int ticksToImpact;
        public void Launch(Thing launcher, IntVec3 target, int ticks)
        {
            this.launcher = launcher;
            destination = target;
            ticksToImpact = ticks;
        }
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_References.Look(ref launcher, "launcher");
            Scribe_Values.Look(ref destination, "destination");
            Scribe_Values.Look(ref ticksToImpact, "ticksToImpact");
        }
        public override void Tick()
        {
            // Nothing along the way is checked. Once the count runs out, the projectile lands on
            // the destination and calls Impact with no hit thing, whereas the game's projectiles
            // can hit things in their path.
            if (--ticksToImpact > 0) return;
            Position = destination;
            Impact(null);
        }
        protected virtual void Impact(Thing hitThing, bool blockedByShield = false) => Destroy(DestroyMode.Vanish);
    }

    public class Verb_LaunchProjectile
    {
        public Pawn caster;
        public ThingWithComps equipment;
        public JobTarget currentTarget;
        public Pawn CasterPawn => caster;
        public ThingWithComps EquipmentSource => equipment;
        // A reloadable item with no charges left cannot be used.
        public bool TryStartCastOn(JobTarget target)
        {
            if (equipment?.GetComp<RimWorld.CompApparelReloadable>()?.remainingCharges == 0) return false;
            currentTarget = target;
            return TryCastShot();
        }
        protected virtual bool TryCastShot() => false;
    }
}
