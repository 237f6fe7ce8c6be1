// Stand-in for the game's DefOf classes: each field is the def of that name, made on first use.
using Verse;

namespace RimWorld
{
    public static class DefOfHelper
    {
        /// <summary>
        /// An unknown name makes and adds a new def, using the name as its label too, where the
        /// game binds DefOf fields once from loaded defs and reports a missing one as an error.
        /// </summary>
        public static T Named<T>(string name) where T : Def, new()
        {
            T def = DefDatabase<T>.GetNamed(name, false);
            if (def == null) DefDatabase<T>.Add(def = new T { defName = name, label = name });
            return def;
        }
    }

    public static class ShaderTypeDefOf { public static ShaderTypeDef EdgeDetect => DefOfHelper.Named<ShaderTypeDef>("EdgeDetect"); }
    public static class PawnCapacityDefOf { public static PawnCapacityDef Manipulation => DefOfHelper.Named<PawnCapacityDef>("Manipulation"); }

    public static class KeyBindingDefOf
    {
        public static KeyBindingDef Misc1 => DefOfHelper.Named<KeyBindingDef>("Misc1");
        public static KeyBindingDef Designator_Cancel => DefOfHelper.Named<KeyBindingDef>("Designator_Cancel");
    }

    public static class SoundDefOf
    {
        public static SoundDef Psycast_Skip_Exit => DefOfHelper.Named<SoundDef>("Psycast_Skip_Exit");
        public static SoundDef Psycast_Skip_Entry => DefOfHelper.Named<SoundDef>("Psycast_Skip_Entry");
        public static SoundDef Designate_PlaceBuilding => DefOfHelper.Named<SoundDef>("Designate_PlaceBuilding");
    }

    public static class FleckDefOf
    {
        public static FleckDef PsycastSkipFlashEntry => DefOfHelper.Named<FleckDef>("PsycastSkipFlashEntry");
        public static FleckDef PsycastSkipInnerExit => DefOfHelper.Named<FleckDef>("PsycastSkipInnerExit");
    }

    public static class JobDefOf
    {
        public static JobDef Wait_MaintainPosture => DefOfHelper.Named<JobDef>("Wait_MaintainPosture");
        public static JobDef Wait => DefOfHelper.Named<JobDef>("Wait");
        public static JobDef Goto => DefOfHelper.Named<JobDef>("Goto");
    }
}
