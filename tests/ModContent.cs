using System;
using System.IO;
using Verse;

// Loads the mod folder (the repository root: About/, Defs/, Languages/, Textures/) into the stand-in, as the game does.
public static class ModContent
{
    public static readonly string Root = FindRoot();

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public static void Load() => LoadedModManager.LoadMod(Root);
}
