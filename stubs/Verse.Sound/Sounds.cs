// Stand-in for the game's sound playing: sounds are not played here.
namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static void PlayOneShot(this SoundDef def, TargetInfo info) { }
        public static void PlayOneShotOnCamera(this SoundDef def, Map map) { }
    }
}
