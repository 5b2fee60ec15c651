// Stand-in for the one member that the mod loader's Harmony has and the NuGet package lacks.
namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        // Removes every patch made under this instance's id.
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
