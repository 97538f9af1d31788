// Stand-in for HarmonyX, the Harmony that BepInEx ships: Lib.Harmony lacks only its CreateAndPatchAll.
// This hands the patching on to Lib.Harmony and does none of its own.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            /// <summary>Applies every patch that the methods of <paramref name="type"/> declare.</summary>
            public static Harmony CreateAndPatchAll(Type type)
            {
                var harmony = new Harmony(type.FullName);
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}
