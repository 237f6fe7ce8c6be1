using System;
using Verse;

// Loads the mod folder (the repository root: About/, Defs/, Languages/, Textures/) into the stand-in, as the game does.
public static class ModContent
{
    public static readonly string Root = LoadedModManager.ModRootAbove(AppContext.BaseDirectory);

    public static void Load() => LoadedModManager.LoadMod(Root);
}
