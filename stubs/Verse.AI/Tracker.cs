// Stand-in for the game's job tracker, goto/carry toils and reservations: a pawn walks one cell a tick and reservations are seen by every pawn.
using System;
using System.Collections.Generic;

namespace Verse.AI
{
    public class JobTracker
    {
        readonly Pawn pawn;
        public Job curJob;
        public JobDriver curDriver;
        IEnumerator<Toil> toils;
        Toil curToil;
        int toilTicks;
        public JobTracker(Pawn pawn) { this.pawn = pawn; }

        public void StartJob(Job newJob, JobCondition lastJobEndCondition, object jobGiver = null, bool resumeCurJobAfterwards = false,
            bool cancelBusyStances = true, object thinkTree = null, object tag = null, bool fromQueue = false, bool canReturnCurJobToPool = false,
            object keepCarryingThingOverride = null, bool continueSleeping = false, bool addToJobsThisTick = true, bool preToilReservationsCanFail = false)
        {
            if (curJob != null) EndCurrentJob(lastJobEndCondition);
            if (newJob.def?.driverClass == null) return;
            var driver = (JobDriver)Activator.CreateInstance(newJob.def.driverClass);
            driver.job = newJob;
            driver.pawn = pawn;
            curJob = newJob;
            curDriver = driver;
            if (!driver.TryMakePreToilReservations(!preToilReservationsCanFail)) { EndCurrentJob(JobCondition.Incompletable); return; }
            toils = driver.Toils().GetEnumerator();
            NextToil();
        }

        public void EndCurrentJob(JobCondition condition)
        {
            if (curJob == null) return;
            pawn.Map?.reservationManager.ReleaseAllBy(pawn);
            curJob = null; curDriver = null; toils = null; curToil = null;
        }

        bool Failed()
        {
            foreach (Func<bool> f in curDriver.globalFailConditions) if (f()) return true;
            foreach (Func<bool> f in curToil.failConditions) if (f()) return true;
            return false;
        }

        void NextToil()
        {
            while (curJob != null)
            {
                if (!toils.MoveNext()) { EndCurrentJob(JobCondition.Succeeded); return; }
                curToil = toils.Current;
                curToil.actor = pawn;
                curDriver.ReadyForNextToil = false;
                toilTicks = 0;
                if (Failed()) { EndCurrentJob(JobCondition.Incompletable); return; }
                curToil.initAction?.Invoke();
                if (curJob == null || curToil.defaultCompleteMode != ToilCompleteMode.Instant) return;
            }
        }

        public void JobTrackerTick()
        {
            if (curJob == null) return;
            if (Failed()) { EndCurrentJob(JobCondition.Incompletable); return; }
            curToil.tickAction?.Invoke();
            toilTicks++;
            if (curJob == null) return;
            bool waited = curToil.defaultCompleteMode is ToilCompleteMode.Delay or ToilCompleteMode.FinishedBusy && toilTicks >= curToil.defaultDuration;
            if (waited || curDriver.ReadyForNextToil) NextToil();
        }
    }

    public static class Toils_Goto
    {
        // Walks one cell a tick toward the target; Touch and ClosestTouch stop next to it or on it.
        public static Toil GotoThing(TargetIndex ind, PathEndMode peMode, bool canGotoSpawnedParent = false)
        {
            var toil = new Toil { defaultCompleteMode = ToilCompleteMode.Never };
            // Steps diagonally straight at the target through anything in the way and stops within
            // one cell whatever peMode is, where the game's version follows a path from its
            // pathfinder and ends as peMode says.
            toil.tickAction = () =>
            {
                Pawn p = toil.actor;
                IntVec3 dest = p.jobs.curJob.GetTarget(ind).Cell, pos = p.Position;
                int dx = Math.Sign(dest.x - pos.x), dz = Math.Sign(dest.z - pos.z);
                if (Math.Abs(dest.x - pos.x) <= 1 && Math.Abs(dest.z - pos.z) <= 1) { p.jobs.curDriver.ReadyForNextToil = true; return; }
                p.Position = pos + new IntVec3(dx, 0, dz);
            };
            return toil;
        }
    }

    public static class Toils_Haul
    {
        public static Toil StartCarryThing(TargetIndex haulableInd, bool putRemainderInQueue = false, bool subtractNumTakenFromJobCount = false, bool failIfStackCountLessThanJobCount = false)
        {
            var toil = new Toil();
            // Carries the whole target thing whatever the job's count, where the game's version
            // takes no more than the count the job names.
            toil.initAction = () =>
            {
                Pawn p = toil.actor;
                p.carryTracker.TryStartCarry(p.jobs.curJob.GetTarget(haulableInd).Thing);
            };
            return toil;
        }
    }

    public class ReservationManager
    {
        readonly List<(Pawn claimant, Job job, JobTarget target)> reservations = new List<(Pawn, Job, JobTarget)>();
        public bool CanReserve(Pawn p, JobTarget target) => !reservations.Exists(r => r.target == target && r.claimant != p);
        public bool Reserve(Pawn p, Job job, JobTarget target)
        {
            if (!CanReserve(p, target)) return false;
            reservations.Add((p, job, target));
            return true;
        }
        public bool IsReservedByAnyoneOf(JobTarget target, Faction faction) =>
            reservations.Exists(r => r.target == target && r.claimant.Faction == faction);
        public void ReleaseAllBy(Pawn p) => reservations.RemoveAll(r => r.claimant == p);
        public void ReleaseAllOn(Thing t) => reservations.RemoveAll(r => r.target.Thing == t);
    }
}
