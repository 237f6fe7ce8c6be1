// Stand-in for the game's jobs: a job names its targets, a driver makes toils, and the tracker runs them tick by tick.
using System;
using System.Collections.Generic;

namespace Verse.AI
{
    public enum PathEndMode { OnCell, Touch, ClosestTouch }
    public enum Danger { None, Some, Deadly }
    public enum JobCondition { None, Succeeded, Incompletable, InterruptForced }
    public enum HaulMode { Undefined, ToCellStorage, ToContainer, ToCellNonStorage }
    public enum TargetIndex { None, A, B }
    public enum ToilCompleteMode { Undefined, Instant, Delay, FinishedBusy, Never }

    public struct JobTarget
    {
        Thing thing;
        IntVec3 cell;
        public JobTarget(IntVec3 cell) { thing = null; this.cell = cell; }
        public Thing Thing => thing;
        public IntVec3 Cell => thing != null ? thing.Position : cell;
        public bool HasThing => thing != null;
        public static implicit operator JobTarget(Thing t) => new JobTarget { thing = t, cell = IntVec3.Invalid };
        public static bool operator ==(JobTarget a, JobTarget b) => a.thing == b.thing && (a.thing != null || a.cell == b.cell);
        public static bool operator !=(JobTarget a, JobTarget b) => !(a == b);
        public override bool Equals(object o) => o is JobTarget t && this == t;
        public override int GetHashCode() => thing?.GetHashCode() ?? cell.GetHashCode();
    }

    public class Job
    {
        public JobDef def;
        public int count = -1;
        public HaulMode haulMode;
        public JobTarget targetA, targetB;
        public JobTarget GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : targetB;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, JobTarget a, JobTarget b = default) =>
            new Job { def = def, targetA = a, targetB = b };
    }

    public class Toil
    {
        public Pawn actor;
        public Action initAction, tickAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
        public int defaultDuration;
        public readonly List<Func<bool>> failConditions = new List<Func<bool>>();
        public void AddFailCondition(Func<bool> condition) => failConditions.Add(condition);
    }

    public abstract class JobDriver
    {
        public Job job;
        public Pawn pawn;
        public readonly List<Func<bool>> globalFailConditions = new List<Func<bool>>();
        public abstract bool TryMakePreToilReservations(bool errorOnFailed);
        protected abstract IEnumerable<Toil> MakeNewToils();
        public IEnumerable<Toil> Toils() => MakeNewToils();
        public virtual void Notify_DamageTaken(DamageInfo dinfo) { }
        public virtual void Notify_PatherFailed() => pawn.jobs.EndCurrentJob(JobCondition.Incompletable);
        public bool ReadyForNextToil;
    }

    public static class JobExtensions
    {
        public static void FailOnDestroyedOrNull(this JobDriver d, TargetIndex ind) =>
            d.globalFailConditions.Add(() => d.job.GetTarget(ind).Thing == null || d.job.GetTarget(ind).Thing.Destroyed);
        /// <summary>
        /// Returns the toil unchanged; the game's version attaches a progress bar to it.
        /// </summary>
        public static Toil WithProgressBarToilDelay(this Toil t, TargetIndex ind, bool interpolateBetweenActorAndTarget = false) => t;
        /// <summary>
        /// Checks only that pawn and target are spawned and the cell is on the map, ignoring peMode
        /// and maxDanger; the game's version also needs a path.
        /// </summary>
        public static bool CanReach(this Pawn p, JobTarget dest, PathEndMode peMode, Danger maxDanger) =>
            p.Spawned && (dest.Thing == null || dest.Thing.Spawned) && dest.Cell.InBounds(p.Map);
        /// <summary>
        /// maxPawns, stackCount and layer are ignored, so one claimant holds a target, where the
        /// game lets up to maxPawns pawns share it.
        /// </summary>
        public static bool CanReserve(this Pawn p, JobTarget target, int maxPawns = 1, int stackCount = -1, object layer = null, bool ignoreOtherReservations = false) =>
            ignoreOtherReservations || p.Map.reservationManager.CanReserve(p, target);
        public static bool Reserve(this Pawn p, JobTarget target, Job job, int maxPawns = 1, int stackCount = -1, object layer = null, bool errorOnFailed = true, bool ignoreOtherReservations = false) =>
            p.Map.reservationManager.Reserve(p, job, target);
    }
}
