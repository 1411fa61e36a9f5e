/*
 * Limits workstation catch-up time and stops burning once work runs out. A HandleFuel prefix caps
 * the elapsed time given to the original method at the longest remaining craft or smelt time. The
 * UpdateTick prefix and postfix pass a flag through Harmony's __state: if the station was burning
 * with work before the tick and has none after it, IsBurning is set to false. The window group's
 * Update patches make the same comparison on the UI side and turn the fuel grid off.
 */
using System;
using System.Reflection.Emit;
using System.Collections.Generic;
using HarmonyLib;

namespace WELDAZO
{
    public class StopFuelPatches
    {
        [HarmonyPatch(typeof(TileEntityWorkstation))]
        [HarmonyPatch("HandleFuel")]
        public class Workstation_HandleFuel
        {
            

            /// <summary>
            /// Sums the remaining queue time: each entry's CraftingTimeLeft plus one full item time
            /// for each further multiple. For example, Multiplier 3, OneItemCraftTime 10 and 4 left
            /// gives 20+4=24.
            /// </summary>
            private static float GetAllRecipe(TileEntityWorkstation Workstation)
            {
                float num = 0f;
                if (Workstation.Queue != null)
                {
                    for (int i = 0; i < Workstation.Queue.Length; i++)
                    {
                        RecipeQueueItem recipeQueueItem = Workstation.Queue[i];
                        if (recipeQueueItem != null)
                        {
                            if (recipeQueueItem.Multiplier > 1)
                            {
                                num += recipeQueueItem.OneItemCraftTime * (float)(recipeQueueItem.Multiplier - 1);
                            }
                            num += recipeQueueItem.CraftingTimeLeft;
                        }
                    }
                }
                return num;
            }

            /// <summary>
            /// True when the item's material ForgeCategory matches one of the station's
            /// MaterialNames, ignoring case; a null category never matches.
            /// </summary>
            private static bool CanSmeltStackItem(TileEntityWorkstation Workstation, ItemClass itemClass)
            {
                string[] materialNames = Workstation.MaterialNames;
                string forgeCategory = itemClass.MadeOfMaterial.ForgeCategory;
                if (forgeCategory != null)
                {
                    for (int i = 0; i < materialNames.Length; i++)
                    {
                        if (forgeCategory.EqualsCaseInsensitive(materialNames[i]))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Estimates the time to smelt a whole input stack. The per-unit time is weight times
            /// MeltTimePerUnit, or weight alone when that value is zero or less; weight 2 and
            /// MeltTimePerUnit 5 give 10.
            /// </summary>
            private static float GetItemStackSmelting(TileEntityWorkstation Workstation, bool[] isUsed, float time, ItemStack itemStack)
            {
                ItemClass itemClass = ItemClass.GetForId(itemStack.itemValue.type);
                if (itemClass != null && CanSmeltStackItem(Workstation, itemClass))
                {
                    float num = itemClass.GetWeight() * (float)((itemClass.MeltTimePerUnit > 0.0) ? itemClass.MeltTimePerUnit : 1.0);

                    // With module flag 0 set, each tool's SmeltingSpeed effect adjusts the
                    // per-unit time through ModifyValue, and the resulting percentage multiplier
                    // is then applied.
                    if (isUsed[0])
                    {
                        for (int i = 0; i < Workstation.Tools.Length; i++)
                        {
                            float num2 = 1f;
                            Workstation.Tools[i].itemValue.ModifyValue(null, null, PassiveEffects.SmeltingSpeed, ref num, ref num2, FastTags<TagGroup.Global>.Parse(itemClass.Name), true, false);
                            num *= num2;
                        }
                    }

                    // A slot time equal to int.MinValue counts every unit at full time: 4 units at
                    // 10 give 40.
                    if (time == (float)int.MinValue)
                    {
                        return num * itemStack.count;
                    }

                    // Otherwise the slot time covers the unit in progress and the rest are counted
                    // in full: 4 units at 10 each with 3 left gives 30+3=33. An empty stack gives
                    // 0.
                    if (itemStack.count > 1)
                    {
                        return (num * (itemStack.count - (1))) + time;
                    }
                    else if (itemStack.count == 1)
                    {
                        return time;
                    }
                }
                return 0;
            }

            static void Prefix(TileEntityWorkstation __instance, float[] ___currentMeltTimesLeft, bool[] ___isModuleUsed, ref float _timePassed)
            {
                float MaxSmeltingTime = 0;

                // Elapsed time under 10 passes through unchanged; only larger jumps are capped.
                if (_timePassed < 10f)
                {
                    return;
                }

                // Input stacks count only when module flag 4 is set, and the largest per-slot
                // estimate is kept, not the sum.
                if (___isModuleUsed[4])
                {
                    for (int i = 0; i < __instance.InputSlotCount; i++)
                    {
                        MaxSmeltingTime = Math.Max(GetItemStackSmelting(__instance, ___isModuleUsed, ___currentMeltTimesLeft[i], __instance.Input[i]), MaxSmeltingTime);
                    }
                }

                float num = Math.Max(GetAllRecipe(__instance), MaxSmeltingTime);

                // Zero means nothing is queued or smelting, and the original elapsed time is kept.
                if (num == 0)
                {
                    return;
                }
            
                // For example, 600 elapsed with 24 of work left becomes 24.
                _timePassed = Math.Min(_timePassed, num);
            }
        }


        [HarmonyPatch(typeof(TileEntityWorkstation))]
        [HarmonyPatch("UpdateTick")]
        public class Workstation_UpdateTick
        {
            /// <summary>
            /// There is work when any queue entry is crafting or any input slot up to
            /// InputSlotCount holds an item.
            /// </summary>
            private static bool Work(TileEntityWorkstation Workstation, RecipeQueueItem[] queueItems, ItemStack[] itemStacks)
            {
                for (int i = 0; i < queueItems.Length; i++)
                {
                    if (queueItems[i].IsCrafting)
                    {
                        return true;
                    }
                }
                for (int i = 0; i < Math.Min(itemStacks.Length, Workstation.InputSlotCount); i++)
                {
                    if (!itemStacks[i].IsEmpty())
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// __state is true only when the station is burning and has work before the original
            /// tick runs.
            /// </summary>
            static void Prefix(TileEntityWorkstation __instance, RecipeQueueItem[] ___queue, ItemStack[] ___input, out bool __state)
            {
                __state = false;
                if (!__instance.IsBurning)
                {
                    return;
                }
                if (!Work(__instance, ___queue, ___input))
                {
                    return;
                }
                __state = true;
            }

            /// <summary>
            /// Turns burning off only on the change from working to idle within this tick, so a
            /// station lit with nothing to do stays burning.
            /// </summary>
            static void Postfix(TileEntityWorkstation __instance, RecipeQueueItem[] ___queue, ItemStack[] ___input, bool __state)
            {
                if (!__state)
                {
                    return;
                }
                if (!__instance.IsBurning)
                {
                    return;
                }
                if (Work(__instance, ___queue, ___input))
                {
                    return;
                }
                __instance.IsBurning = false;
            }
        }

        [HarmonyPatch(typeof(XUiC_WorkstationWindowGroup))]
        [HarmonyPatch("Update")]
        public class XUiC_WorkstationFuel
        {
            /// <summary>
            /// UI-side work test: any recipe stack crafting, or a non-empty input slot within the
            /// controller count of the grid returned by GetChildByType. A missing input window
            /// counts as no input.
            /// </summary>
            private static bool Work(XUiC_CraftingQueue Queue, XUiC_WorkstationInputGrid input)
            {
                XUiC_RecipeStack[] recipesToCraft = Queue.GetRecipesToCraft();
                for (int i = 0; i < recipesToCraft.Length; i++)
                {
                    if (recipesToCraft[i].IsCrafting)
                    {
                        return true;
                    }
                }
                if (input == null)
                {
                    return false;
                }
                int num = input.WindowGroup.Controller.GetChildByType<XUiC_ItemStackGrid>().GetItemStackControllers().Length;
                ItemStack[] slots = input.GetSlots();
                for (int i = 0; i < Math.Min(slots.Length, num); i++)
                {
                    if (!slots[i].IsEmpty())
                    {
                        return true;
                    }
                }
                return false;
            }
            static void Prefix(out bool __state, XUiC_CraftingQueue ___craftingQueue, XUiC_WorkstationInputGrid ___inputWindow)
            {
                // The work state is captured before Update runs so the postfix can detect a
                // change.
                __state = Work(___craftingQueue, ___inputWindow);
            }

            static void Postfix(bool __state, XUiC_CraftingQueue ___craftingQueue, XUiC_WorkstationInputGrid ___inputWindow, XUiC_WorkstationFuelGrid ___fuelWindow)
            {
                if (!__state)
                {
                    return;
                }
                if (Work(___craftingQueue, ___inputWindow))
                {
                    return;
                }


                // Burning is not checked here. The fuel window is turned off whenever work ends
                // during Update, and this is skipped when there is no fuel window.
                ___fuelWindow?.TurnOff();

            }
        }
    }
}
