/*
 * Gives emptied loot containers a respawn countdown driven by the LootRespawnDays game preference.
 * The text prefix shows the day and hour of the respawn. The tick prefix runs the base TileEntity
 * tick and clears the touched flags once enough whole days have passed. At zero or below, the
 * original text is used and the tick does only the base work.
 */
using HarmonyLib;
using System.Reflection.Emit;

namespace WELDAZO
{
    public class LootRespawnTimePatches
    {
        [HarmonyPatch(typeof(BlockLoot))]
        [HarmonyPatch("GetActivationText")]
        public class Patch_BlockLoot_GetActivationText
        {
            public static bool Prefix(BlockLoot __instance, ref string __result, WorldBase _world, int _clrIdx, Vector3i _blockPos)
            {
                if (GamePrefs.GetInt(EnumGamePrefs.LootRespawnDays) > 0)
                {  
                    TileEntityLootContainer tileEntityLootContainer = _world.GetTileEntity(_clrIdx, _blockPos) as TileEntityLootContainer;
                    if (tileEntityLootContainer != null && tileEntityLootContainer.bTouched && tileEntityLootContainer.IsEmpty())
                    {
                        // Adds the touch hour, the touch day in hours and the delay in hours. If
                        // WorldTimeToHours gives 14, WorldTimeToDays gives 3 and the delay is 7
                        // days, the total is 14+72+168=254, shown as day 10, hour 14.
                        int totalHour = GameUtils.WorldTimeToHours(tileEntityLootContainer.worldTimeTouched) + GameUtils.WorldTimeToDays(tileEntityLootContainer.worldTimeTouched) *24+ GamePrefs.GetInt(EnumGamePrefs.LootRespawnDays) * 24;
                        __result = string.Format(Localization.Get("LootRespawnDays"), totalHour / 24, totalHour %24);
                        return false;
                    }
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(TileEntityLootContainer))]
        [HarmonyPatch("UpdateTick")]
        public class Patch_TileEntityLootContainer_UpdateTick
        {
            public static bool Prefix(TileEntityLootContainer __instance,World world)
            {
                // Runs the base TileEntity tick through the reverse patch, because returning false
                // below skips the loot container's own UpdateTick entirely.
                PatchTileEntity.UpdateTick(__instance, world);
                if (GamePrefs.GetInt(EnumGamePrefs.LootRespawnDays) > 0)
                {
                    if (__instance.bPlayerStorage == false && __instance.bTouched && __instance.IsEmpty())
                    {
                        int totalHourWorld_SevenDays = GameUtils.WorldTimeToHours(world.worldTime) + GameUtils.WorldTimeToDays(world.worldTime) * 24;
                        int totalHourbox_SevenDays = GameUtils.WorldTimeToHours(__instance.worldTimeTouched) + GameUtils.WorldTimeToDays(__instance.worldTimeTouched) * 24;
                        // Whole days elapsed, truncated: 167 hours gives 6 and 168 gives 7, so
                        // with a 7-day setting the reset happens on the tick that reaches hour
                        // 168.
                        int realLootAwardHours = (totalHourWorld_SevenDays - totalHourbox_SevenDays) / 24;
                        if (realLootAwardHours >= GamePrefs.GetInt(EnumGamePrefs.LootRespawnDays))
                        {
                            __instance.bWasTouched = false;
                            __instance.bTouched = false;
                            __instance.SetModified();
                        }
                    }
                }

                return false;
            }
        }

        [HarmonyPatch]
        public class PatchTileEntity
        {
            /// <summary>
            /// Harmony fills this empty stub with the original TileEntity.UpdateTick body at patch
            /// time, so calling it runs the base class logic directly.
            /// </summary>
            [HarmonyReversePatch()]
            [HarmonyPatch(typeof(TileEntity), "UpdateTick")]
            public static void UpdateTick(object instance,World _dt)
            {
            }
        }
    }
}
