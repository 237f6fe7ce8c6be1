// Stand-in for the game's thing comps: a comp holds its properties and parent, and the power, fuel and switch comps hold their state.
using System;
using System.Collections.Generic;

namespace Verse
{
    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
        public virtual void Initialize(CompProperties props) { this.props = props; }
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() { yield break; }
        public virtual IEnumerable<Gizmo> CompGetWornGizmosExtra() { yield break; }
        public virtual void PostExposeData() { }
        public virtual void CompTickRare() { }
        public virtual void PostDraw() { }
    }
}

namespace RimWorld
{
    using Verse;

    public class CompProperties_Battery : CompProperties
    {
        public float storedEnergyMax = 1000f;
        public CompProperties_Battery() { compClass = typeof(CompPowerBattery); }
    }

    public class CompPowerBattery : ThingComp
    {
        float stored;
        public float StoredEnergy => stored;
        public CompProperties_Battery Props => (CompProperties_Battery)props;
        public void SetStoredEnergyPct(float pct) => stored = Props.storedEnergyMax * pct;
        public override void PostExposeData() => Scribe_Values.Look(ref stored, "storedPower");
    }

    // The difficulty's fuel multiplier is the plain 1 here.
    public class CompProperties_Refuelable : CompProperties
    {
        public float FuelMultiplierCurrentDifficulty => 1f;
        public CompProperties_Refuelable() { compClass = typeof(CompRefuelable); }
    }

    public class CompRefuelable : ThingComp
    {
        /// <summary>
        /// Fuel has no upper bound here, so Refuel adds without limit, whereas the game caps fuel
        /// at the properties' fuel capacity.
        /// </summary>
        float fuel;
        public float Fuel => fuel;
        public CompProperties_Refuelable Props => (CompProperties_Refuelable)props;
        // Added fuel is scaled by the multiplier; consumed fuel is not.
        public void Refuel(float amount) => fuel += amount * Props.FuelMultiplierCurrentDifficulty;
        public void ConsumeFuel(float amount) => fuel = Math.Max(0f, fuel - amount);
        public override void PostExposeData() => Scribe_Values.Look(ref fuel, "fuel");
    }

    public class CompFlickable : ThingComp
    {
        bool on = true;
        public bool SwitchIsOn => on;
        /// <summary>
        /// Only flips the flag; the game's DoFlick also plays the switch sound and signals the
        /// thing's comps.
        /// </summary>
        public void DoFlick() => on = !on;
        public override void PostExposeData() => Scribe_Values.Look(ref on, "switchOn", true);
    }

    public class CompProperties_ApparelReloadable : CompProperties
    {
        public int maxCharges = 1;
        public CompProperties_ApparelReloadable() { compClass = typeof(CompApparelReloadable); }
    }

    public class CompApparelReloadable : ThingComp
    {
        public int remainingCharges = 1;
        Verb_LaunchProjectile verb;
        // The verb the wearer casts, made once from the item's first verb in its def.
        public Verb_LaunchProjectile PrimaryVerb
        {
            get
            {
                if (verb == null && parent.def.verbs.Count > 0)
                    verb = (Verb_LaunchProjectile)Activator.CreateInstance(parent.def.verbs[0].verbClass);
                if (verb != null) { verb.equipment = parent; verb.caster = (parent as Apparel)?.Wearer; }
                return verb;
            }
        }
        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            if (props is CompProperties_ApparelReloadable p) remainingCharges = p.maxCharges;
        }
        public void UsedOnce() { if (remainingCharges > 0) remainingCharges--; }
        public override void PostExposeData() => Scribe_Values.Look(ref remainingCharges, "remainingCharges");
    }
}
