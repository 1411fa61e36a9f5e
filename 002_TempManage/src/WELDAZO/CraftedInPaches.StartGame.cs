/*
 * Harmony patches that change the game's item tooltip, crafting, drop-box and block repair/upgrade
 * code so that containers near the player act as part of the player's inventory. Each container
 * patch first checks a flag in ConfigFunction.config (advancedRecipes or blockUpgradeRepair) and
 * leaves the original method alone when that flag is off. Item counts, item listings and has-items
 * checks add or search stacks from RemoteCraftingUtils.SearchNearbyContainers. Removal takes items
 * from the toolbelt, then the backpack, then walks nearby tile entities and lowers their slot
 * counts. The item description binding is rebuilt with a repair-tool line and a crafting-area
 * line, and Broadcastmanager is started on StartGame and cleaned up on UnloadWorld.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace WELDAZO
{
    /// <summary>
    /// Holds a lookup for a mod DLL on disk, the item-description tooltip patch, and GetCraftArea,
    /// which formats the crafting-area line for that patch.
    /// </summary>
    public class CraftedInPaches
    {
        /// <summary>
        /// Mods folder next to the game data folder; on a macOS player, Application.dataPath points
        /// inside the app bundle, so the path climbs one more level.
        /// </summary>
        static string otherDirectories
        {
            get
            {
                if (Application.platform == RuntimePlatform.OSXPlayer) return Application.dataPath + "/../../Mods";
                return Application.dataPath + "/../Mods";
            }
        }
        /// <summary>
        /// Returns the full path of the first mod subfolder that holds "&lt;CraftedIn&gt;.dll", or
        /// null when the name is null or empty or no folder has it. Directory.GetDirectories throws
        /// if the Mods folder does not exist, and it does not promise any order, so with duplicates
        /// any one of the matches may win.
        /// </summary>
        public static string GetCraftedInLocation(string CraftedIn)
        {
            if (CraftedIn == null || CraftedIn == "") return null;
           foreach (var directory in Directory.GetDirectories(otherDirectories))
            {
                // Path.Combine drops the earlier segments when a later one is rooted, so when
                // GetDirectories returns an absolute path, the test path is that folder plus the
                // DLL name.
                string test = System.IO.Path.Combine(Environment.CurrentDirectory, "Mods", directory, CraftedIn + ".dll");
                if (File.Exists(test))
                {
                    return test;
                }
            }
            return null;
        }
        /// <summary>
        /// Postfix on the item info window that replaces the text of the item description binding.
        /// </summary>
        [HarmonyPatch(typeof(XUiC_ItemInfoWindow))]
        public class CI
        {
            /// <summary>
            /// Runs after the original binding lookup and, for itemdescription only, throws away
            /// the original value and builds a new one: the localized description, the description
            /// of any unlocked item, a repair-tool line and a crafting-area line. It sets __result
            /// to true so the binding counts as resolved.
            /// </summary>
            [HarmonyPatch("GetBindingValueInternal")]
            [HarmonyPostfix]
            public static void Postfix(XUiC_ItemInfoWindow __instance, ref bool __result, ref string value, ref string bindingName, ref ItemClass ___itemClass, ref ItemStack ___itemStack)
            {
                // Every other binding name keeps the value and result that the original method
                // produced.
                if (bindingName == null || bindingName != "itemdescription") return;
                var descString = string.Empty;
                if (___itemClass != null)
                {
                    if (___itemClass.IsBlock())
                    {
                        // For blocks, the description key is taken from the Block.list entry at
                        // the item class Id, not from the item class itself.
                        string descKeyBlock = Block.list[___itemClass.Id].DescriptionKey;
                        if (Localization.Exists(descKeyBlock, false))
                        {
                            descString = Localization.Get(descKeyBlock, false);
                        }
                    }
                    else
                    {
                        string descKey = ___itemClass.DescriptionKey;
                        if (Localization.Exists(descKey, false))
                        {
                            descString = Localization.Get(descKey, false);
                        }

                        // When the item unlocks another item class, that class's description
                        // follows after a blank line; a name that resolves to no class adds
                        // nothing.
                        if (___itemClass.Unlocks != "")
                        {
                            ItemClass itemClass2 = ItemClass.GetItemClass(___itemClass.Unlocks);
                            if (itemClass2 != null)
                            {
                                descString += "\n\n" + Localization.Get(itemClass2.DescriptionKey, false);
                            }
                        }
                    }
                }
                if (___itemStack != null && !___itemStack.IsEmpty())
                {
                    ItemClass itemClass3 = ___itemStack.itemValue.ItemClass;
                    // Only the first RepairTools entry is shown. The label is wrapped in the UI's
                    // colour tags, so the line reads "\n<green label>: <tool name>".
                    if (itemClass3.RepairTools != null && itemClass3.RepairTools.Length > 0)
                    {
                        ItemClass itemClass2 = ItemClass.GetItemClass(itemClass3.RepairTools[0].Value);
                        if (itemClass2 != null)
                        {
                            descString = string.Format("{0}\n[00ff00]{1}[-]: {2}", descString, Localization.Get("RepairWithName"), Localization.Get(itemClass2.GetItemName(), false));
                        }
                    }
                }
                if (___itemStack != null && !___itemStack.IsEmpty())
                {
                    if (___itemStack.itemValue != null)
                    {
                        // Gathers each distinct crafting area of the recipes that output this
                        // exact item type. Recipes with a null area are skipped, an empty-string
                        // area is kept, and wildcard forge-category recipes are left out.
                        List<string> craftingtable = new List<string>();
                        foreach (var item in XUiM_Recipes.GetRecipes())
                        {
                            if (item.craftingArea != null)
                            {
                                if (item.itemValueType == ___itemStack.itemValue.type && !item.wildcardForgeCategory)
                                {
                                    if (!craftingtable.Contains(item.craftingArea))
                                    {
                                        craftingtable.Add(item.craftingArea);
                                    }

                                }
                            }
                        }
                        // An empty list leaves descString unchanged, so items no recipe makes get
                        // no area line.
                        descString = CraftedInPaches.GetCraftArea(descString, craftingtable);
                    }
                }
                // Written even when descString is still empty, for example when there is no item
                // class and no stack, so the tooltip then shows nothing.
                value = descString;
                __result = true;
            }
        }
        /// <summary>
        /// Appends one coloured "AreaName:" header before the first entry, then each area's
        /// localized name separated by ", ". An empty list returns text untouched. Example:
        /// ["workbench", ""] gives text + "\n[label]: " + Loc(workbench) + ", " + Loc("") +
        /// Loc(Backpack), because an empty area name also gets the Backpack name appended.
        /// </summary>
        public static string GetCraftArea(string text, List<string> crafting)
        {
            for (int i = 0; i < crafting.Count; i++)
            {
                if (crafting.Count > 0 && i == 0)
                {
                    text = string.Format("{0}\n[00ff00]{1}[-]: {2}", text, Localization.Get("AreaName"), "");
                }
                text = text + Localization.Get(crafting[i], false);
                if (crafting[i] == "")
                {
                    text = text + Localization.Get("Backpack");
                }
                if (crafting.Count > 1 && i < crafting.Count - 1)
                {
                    text = text + ", ";
                }


            }
            return text;
        }
    }
    /// <summary>
    /// Moves items out of a drop-box container into other nearby containers when its loot window
    /// closes.
    /// </summary>
    public class DropBoxToContainersPatches
    {
        private static ClsLog clsLog = new ClsLog();
        [HarmonyPatch(typeof(XUiC_LootContainer))]
        [HarmonyPatch("OnClose")]
        public class XUiCLootContainerOnClose
        {
            /// <summary>
            /// Runs before OnClose and always returns true, so the original close still runs after
            /// the items have been moved. It acts only when the flag is on, the block has a DropBox
            /// property that parses as true, and a local tile entity with items exists.
            /// </summary>
            public static bool Prefix(XUiC_LootContainer __instance)
            {
                // Niet uitgezet en heeft een DropBox prop
                if (!ConfigFunction.config.advancedRecipes.ReadFromContainers) return true;
                if (!__instance.blockValue.Block.Properties.Values.ContainsKey("DropBox")) return true;

                // Is een TileEntity
                if (__instance.localTileEntity == null) return true;

                bool dropbox;
                // If the property text cannot be parsed, dropbox stays false and the container
                // behaves as an ordinary one.
                StringParsers.TryParseBool(__instance.blockValue.Block.Properties.Values["DropBox"], out dropbox);
                if (dropbox == false) return true;

                string distanceSetting = ConfigFunction.config.advancedRecipes.Distance;
                // 30 is the search radius unless the config holds a non-empty distance string.
                float distance = 30f;
                if (!string.IsNullOrEmpty(distanceSetting))
                {
                    distance = StringParsers.ParseFloat(distanceSetting);
                }
                var ___localPlayer = __instance.xui.playerUI.entityPlayer;

                if (__instance.localTileEntity.items == null) return true;
                for (int i = 0; i < __instance.localTileEntity.items.Length; i++)
                {
                    if (!__instance.localTileEntity.items[i].IsEmpty())
                    {
                        // A slot is cleared only when AddToNearbyContainer reports success.
                        // Otherwise it is written back with UpdateSlot, which keeps whatever stack
                        // object is in the slot.
                        if (RemoteCraftingUtils.AddToNearbyContainer(___localPlayer, __instance.localTileEntity.items[i], distance))
                        {
                            // The slot gets its own empty stack from Clone instead of holding the
                            // static ItemStack.Empty instance.
                            __instance.localTileEntity.items[i] = ItemStack.Empty.Clone();
                        }
                        else
                        {
                            __instance.localTileEntity.UpdateSlot(i, __instance.localTileEntity.items[i]);
                        }
                    }
                }
                // Marks the tile entity changed once, after all slots have been processed.
                __instance.localTileEntity.SetModified();
                return true;
            }
        }
    }
    public class GameManagerPatches
    {
        [HarmonyPatch(typeof(GameStateManager))]
        [HarmonyPatch("StartGame")]
        public class StartGame
        {
            public static void Postfix()
            {
                // Paired with the UnloadWorld postfix below, which calls Broadcastmanager.Cleanup
                // when an instance exists.
                Broadcastmanager.Init();
            }
        }
    }
    /// <summary>
    /// Patches that make crafting count, list, check and consume items from nearby containers as
    /// well as the player's own inventory, while advancedRecipes.ReadFromContainers is on.
    /// </summary>
    public class IngredientsFromContainersPatches
    {
        [HarmonyPatch(typeof(XUiC_RecipeList))]
        [HarmonyPatch("BuildRecipeInfosList")]
        public class BuildRecipeInfosList
        {
            static public bool Prefix(XUiC_RecipeList __instance, ref List<ItemStack> _items)
            {
                if (!ConfigFunction.config.advancedRecipes.ReadFromContainers) return true;

                var ___localPlayer = __instance.xui.playerUI.entityPlayer;
                // Adds the stacks to the caller's list in place before the original builds the
                // recipe infos, so recipes can be shown as craftable from container stock.
                _items.AddRange(RemoteCraftingUtils.SearchNearbyContainers(___localPlayer));

                return true;
            }
        }
        [HarmonyPatch(typeof(XUiM_PlayerInventory))]
        [HarmonyPatch("GetItemCount")]
        [HarmonyPatch(new Type[] { typeof(ItemValue) })]
        public class GetItemCount
        {
            // Adds the count of every matching stack found in nearby containers to the inventory
            // count the original computed.
            static public void Postfix(ref int __result, ItemValue _itemValue, EntityPlayerLocal ___localPlayer)
            {
                if (!ConfigFunction.config.advancedRecipes.ReadFromContainers) return;

                int totalCount = 0;
                foreach (ItemStack itemStack in RemoteCraftingUtils.SearchNearbyContainers(___localPlayer, _itemValue))
                {
                    totalCount += itemStack.count;
                }
                __result = __result + totalCount;
            }
        }
        [HarmonyPatch(typeof(XUiM_PlayerInventory))]
        [HarmonyPatch("GetAllItemStacks")]
        public class GetAllItemStacks
        {
            static public void Postfix(ref List<ItemStack> __result, EntityPlayerLocal ___localPlayer)
            {
                if (!ConfigFunction.config.advancedRecipes.ReadFromContainers) return;
                // Appends nearby container stacks to the list the original returned; the added
                // stacks come from the containers, not from the player.
                __result.AddRange(RemoteCraftingUtils.SearchNearbyContainers(___localPlayer));
            }
        }
        [HarmonyPatch(typeof(XUiC_IngredientEntry))]
        [HarmonyPatch("GetBindingValueInternal")]
        public class GetBindingValue
        {
            /// <summary>
            /// Takes over only the haveneedcount binding and returns false for it, so the original
            /// is skipped; other bindings fall through to the original. The need figure is
            /// ingredient count times craft count, e.g. 5 per craft with a count of 3 gives "/15".
            /// </summary>
            public static bool Prefix(XUiC_IngredientEntry __instance, ref bool __result, ref string value, string bindingName, CachedStringFormatter<int> ___needcountFormatter,
                   CachedStringFormatter<int> ___havecountFormatter, bool ___materialBased, ItemStack ___ingredient, string ___material, XUiC_RecipeCraftCount ___craftCountControl, CachedStringFormatterXuiRgbaColor ___itemicontintcolorFormatter)
            {
                if (!ConfigFunction.config.advancedRecipes.ReadFromContainers) return true;

                bool flag1 = ___ingredient != null;
                if (bindingName == "haveneedcount")
                {
                    // Without an ingredient, both parts are empty and the binding shows an empty
                    // string.
                    string str1 = flag1 ? ___needcountFormatter.Format(___ingredient.count * ___craftCountControl.Count) : "";
                    int haveCount = 0;
                    XUiC_WorkstationMaterialInputGrid childByType1 = __instance.WindowGroup.Controller.GetChildByType<XUiC_WorkstationMaterialInputGrid>();
                    if (childByType1 != null)
                    {
                        // Material-based ingredients show the weight held in the material input
                        // grid; other ingredients use PlayerInventory.GetItemCount, which the
                        // GetItemCount postfix above extends with container stock.
                        if (___materialBased)
                            value = flag1 ? ___havecountFormatter.Format(childByType1.GetWeight(___material)) + "/" + str1 : "";
                        else
                            value = flag1 ? ___havecountFormatter.Format(__instance.xui.PlayerInventory.GetItemCount(___ingredient.itemValue)) + "/" + str1 : "";

                    }
                    else
                    {
                        XUiC_WorkstationInputGrid childByType2 = __instance.WindowGroup.Controller.GetChildByType<XUiC_WorkstationInputGrid>();
                        // At a workstation input grid, the have figure is counted from the grid
                        // rather than from the player's inventory.
                        if (childByType2 != null)
                            value = flag1 ? ___havecountFormatter.Format(childByType2.GetItemCount(___ingredient.itemValue)) + "/" + str1 : "";
                        else
                        {
                            value = flag1 ? ___havecountFormatter.Format(__instance.xui.PlayerInventory.GetItemCount(___ingredient.itemValue)) + "/" + str1 : "";
                            if (flag1)
                            {
                                // With an ingredient present, the value is rebuilt from the same
                                // inventory count, now kept in haveCount.
                                haveCount = __instance.xui.PlayerInventory.GetItemCount(___ingredient.itemValue);
                                value = ___havecountFormatter.Format(haveCount) + "/" + str1;
                            }

                        }
                    }

                    __result = true;
                    return false;
                }
                else
                    return true;
            }
        }
        [HarmonyPatch(typeof(XUiM_PlayerInventory))]
        [HarmonyPatch("HasItems")]
        public class HasItems
        {
            /// <summary>
            /// A pass-through postfix: its return value replaces the method's bool result. A true
            /// result from the original is kept. Otherwise, for each required stack it needs count
            /// × multiplier, adding backpack slots, then toolbelt slots, then nearby container
            /// stacks into one running total. For example, 4 × 2 = 8 needed with 3 in the bag, 2 on
            /// the toolbelt and 5 nearby reaches 10 and passes.
            /// </summary>
            static bool Postfix(bool __result, IList<ItemStack> _itemStacks, EntityPlayerLocal ___localPlayer, int _multiplier)
            {
                if (!ConfigFunction.config.advancedRecipes.ReadFromContainers) return __result;

                if (__result) return true;

                int conditionsMet = 0;
                foreach (ItemStack itemStackReqCraft in _itemStacks)
                {
                    int totalCount = 0;
                    int requiredItemCount = itemStackReqCraft.count * _multiplier;
                    foreach (ItemStack itemStack1 in ___localPlayer.bag.GetSlots())
                    {
                        if (!itemStack1.IsEmpty())
                        {
                            // Stacks match on item-or-block id, so quality or other item value
                            // fields are not compared.
                            if (itemStackReqCraft.itemValue.GetItemOrBlockId() == itemStack1.itemValue.GetItemOrBlockId())
                            {
                                totalCount += itemStack1.count;
                                if (totalCount >= requiredItemCount)
                                    break;
                            }
                        }
                    }
                    if (totalCount >= requiredItemCount)
                    {
                        conditionsMet++;
                        continue;
                    }
                    foreach (ItemStack itemStack2 in ___localPlayer.inventory.GetSlots())
                    {
                        if (!itemStack2.IsEmpty())
                        {
                            if (itemStackReqCraft.itemValue.GetItemOrBlockId() == itemStack2.itemValue.GetItemOrBlockId())
                            {
                                totalCount += itemStack2.count;
                                if (totalCount >= requiredItemCount)
                                    break;
                            }
                        }
                    }
                    if (totalCount >= requiredItemCount)
                    {
                        conditionsMet++;
                        continue;
                    }

                    foreach (ItemStack itemStack2 in RemoteCraftingUtils.SearchNearbyContainers(___localPlayer, itemStackReqCraft.itemValue))
                    {
                        if (!itemStack2.IsEmpty())
                        {
                            if (itemStackReqCraft.itemValue.GetItemOrBlockId() == itemStack2.itemValue.GetItemOrBlockId())
                            {
                                totalCount += itemStack2.count;
                                if (totalCount >= requiredItemCount)
                                    break;
                            }
                        }
                    }
                    // One requirement that even the three sources together cannot meet fails the
                    // whole check at once.
                    if (totalCount < requiredItemCount)
                    {
                        return false;
                    }
                    if (totalCount >= requiredItemCount)
                    {
                        conditionsMet++;
                    }
                }
                // Reached only when no requirement fell short. Entries for the same item are each
                // checked against the full stock, so their amounts are not added together.
                return conditionsMet >= _itemStacks.Count;
            }
        }
        [HarmonyPatch(typeof(XUiM_PlayerInventory))]
        [HarmonyPatch("RemoveItems")]
        public class RemoveItems
        {
            /// <summary>
            /// Replaces the original removal completely when the flag is on and hands the work to
            /// RemoteCraftingUtils.ConsumeItem, with the backpack and toolbelt taken from private
            /// fields.
            /// </summary>
            static public bool Prefix(XUiM_PlayerInventory __instance, IList<ItemStack> _itemStacks, EntityPlayerLocal ___localPlayer, int _multiplier, IList<ItemStack> _removedItems, Bag ___backpack, Inventory ___toolbelt)
            {
                if (!ConfigFunction.config.advancedRecipes.ReadFromContainers) return true;

                if (_removedItems == null)
                {
                    // The parameter is not ref, so a list created here is seen only by ConsumeItem
                    // and not by the caller.
                    _removedItems = new List<ItemStack>();
                }
                RemoteCraftingUtils.ConsumeItem(_itemStacks, ___localPlayer, _multiplier, _removedItems, ___backpack, ___toolbelt);

                return false;
            }
        }
        [HarmonyPatch(typeof(World))]
        [HarmonyPatch("UnloadWorld")]
        public class WorldUnloadWorld
        {
            static void Postfix()
            {
                // Cleanup runs only when a Broadcastmanager instance exists, so unloading a world
                // in which StartGame never ran does nothing here.
                if (Broadcastmanager.HasInstance == false)
                {
                    return;
                }
                Broadcastmanager.Cleanup();
            }
        }
    }
    /// <summary>
    /// Patches that let block upgrades and repairs use materials from nearby containers, controlled
    /// by blockUpgradeRepair settings.
    /// </summary>
    public class ItemActionRepairPatches
    {
        [HarmonyPatch(typeof(ItemActionRepair))]
        [HarmonyPatch("RemoveRequiredResource")]
        public class RemoveRequiredResource
        {
            /// <summary>
            /// Replaces the original resource removal when blockUpgradeRepair.ReadFromContainers is
            /// on. The required count comes from the block's upgrade item count property. The
            /// toolbelt is tried first, then the backpack, and each is used only if it alone holds
            /// the full count. Failing both, the material is drained from nearby containers.
            /// </summary>
            static bool Prefix(ref bool __result, ItemActionRepair __instance, ItemInventoryData data, BlockValue blockValue)
            {
                if (!ConfigFunction.config.blockUpgradeRepair.ReadFromContainers) return true;
                Block block = blockValue.Block;
                ItemValue itemValue = ItemClass.GetItem(__instance.GetUpgradeItemName(block));
                int result;
                if (!int.TryParse(block.Properties.Values[Block.PropUpgradeBlockClassItemCount], out result))
                {
                    // Original skipped with __result still at its default false when the count
                    // property is not an integer.
                    return false;
                }
                if (data.holdingEntity.inventory.GetItemCount(itemValue) >= result && data.holdingEntity.inventory.DecItem(itemValue, result, false, null) == result)
                {
                    EntityPlayerLocal entityPlayerLocal = data.holdingEntity as EntityPlayerLocal;
                    if (entityPlayerLocal != null && result != 0)
                    {
                        entityPlayerLocal.AddUIHarvestingItem(new ItemStack(itemValue, -result), false);
                    }
                    __result = true;
                    return false;
                }
                if (data.holdingEntity.bag.GetItemCount(itemValue) >= result && data.holdingEntity.bag.DecItem(itemValue, result, false, null) == result)
                {
                    EntityPlayerLocal entityPlayerLocal2 = data.holdingEntity as EntityPlayerLocal;
                    if (entityPlayerLocal2 != null)
                    {
                        entityPlayerLocal2.AddUIHarvestingItem(new ItemStack(itemValue, -result), false);
                    }
                    __result = true;
                    return false;
                }

                // Containers are found around the world's primary player, not around
                // data.holdingEntity.
                EntityAlive primaryPlayer = (EntityAlive)GameManager.Instance.World.GetPrimaryPlayer();
                float distance = 30f;
                string distanceSetting = ConfigFunction.config.blockUpgradeRepair.Distance;
                if (!string.IsNullOrEmpty(distanceSetting))
                {
                    distance = StringParsers.ParseFloat(distanceSetting);
                }
                var tileEntities = RemoteCraftingUtils.GetTileEntities(primaryPlayer, distance);

                //UseMats
                int quantitytouse = result;
                // Only stackToRemove's item class is used below; slots are matched by ItemClass,
                // and quantitytouse tracks how much is still owed.
                ItemStack stackToRemove = new ItemStack(ItemClass.GetItem(__instance.GetUpgradeItemName(block)), result);
                foreach (var tileEntity in tileEntities)
                {
                    if (quantitytouse <= 0)
                        break;
                    ITileEntityLootable container;
                    if (tileEntity.TryGetSelfOrFeature(out container) && container.HasItem(stackToRemove.itemValue))
                    {
                        for (int i = 0; i < container.items.Length; i++)
                        {
                            ItemStack itemS = container.items[i];
                            if (!itemS.IsEmpty() && itemS.itemValue.ItemClass == stackToRemove.itemValue.ItemClass)
                            {
                                // A slot holding enough pays the rest in one step. A smaller slot
                                // is drained one at a time until it is empty: e.g. owing 5 from a
                                // slot of 3 leaves the slot at 0 and 2 still owed for later slots
                                // or containers.
                                if (itemS.count >= quantitytouse)
                                {
                                    itemS.count -= quantitytouse;
                                    quantitytouse = 0;
                                }
                                else
                                {
                                    do
                                    {
                                        --itemS.count;
                                        --quantitytouse;
                                        if (itemS.count <= 0)
                                            break;
                                    } while (quantitytouse >= 0);
                                }
                                // Emptied slots get a fresh empty stack; others are written back
                                // with their lowered count, and the container is marked modified.
                                if (itemS.count < 1)
                                {
                                    container.UpdateSlot(i, ItemStack.Empty.Clone());
                                }
                                else
                                {
                                    container.UpdateSlot(i, itemS);
                                }
                                container.SetModified();
                            }
                        }
                    }
                }
                // Reports the full required count as removed and sets __result true, whatever
                // total the containers actually supplied.
                primaryPlayer.AddUIHarvestingItem(new ItemStack(itemValue, -result), false);
                __result = true;
                return false;
            }
        }
        [HarmonyPatch(typeof(ItemActionRepair))]
        [HarmonyPatch("CanRemoveRequiredResource")]
        public class CanRemoveRequiredResource
        {
            /// <summary>
            /// Acts only when the original said the resource cannot be removed. The nearby-enemy
            /// check runs even when ReadFromContainers is off. When an enemy is within
            /// DistanceEnemy (default 30), it shows a tooltip and leaves the result false.
            /// </summary>
            static void Postfix(ref bool __result, ItemActionRepair __instance, ItemInventoryData data, BlockValue blockValue)
            {
                if (__result == false)
                {
                    EntityPlayerLocal localPlayerFromWorld = GameManager.Instance.World.GetPrimaryPlayer();
                    if (ConfigFunction.config.blockUpgradeRepair.BlockOnNearbyEnemies)
                    {
                        float enemyDistance = 30f;
                        string enemyDistanceSetting = ConfigFunction.config.blockUpgradeRepair.DistanceEnemy;
                        if (!string.IsNullOrEmpty(enemyDistanceSetting))
                        {
                            enemyDistance = StringParsers.ParseFloat(enemyDistanceSetting);
                        }
                        if (RemoteCraftingUtils.IsEnemyNearby(data.holdingEntity, enemyDistance))
                        {
                            GameManager.ShowTooltip(localPlayerFromWorld, Localization.Get("xuiCraftFromContainersSCore", false));
                            return;
                        }
                    }
                    if (!ConfigFunction.config.blockUpgradeRepair.ReadFromContainers) return;

                    Block block = blockValue.Block;
                    string upgradeItemName = __instance.GetUpgradeItemName(block);
                    int itemCount;
                    // An unparsable upgrade count leaves the original false result in place.
                    if (!int.TryParse(block.Properties.Values[Block.PropUpgradeBlockClassItemCount], out itemCount))
                    {
                        return;
                    }

                    ItemStack itemStack = new ItemStack(ItemClass.GetItem(upgradeItemName), itemCount);
                    //Remotecrafting start
                    float distance = 30f;
                    string distanceSetting = ConfigFunction.config.blockUpgradeRepair.Distance;
                    if (!string.IsNullOrEmpty(distanceSetting))
                    {
                        distance = StringParsers.ParseFloat(distanceSetting);
                    }
                    // Only container stock is summed here; what the player carries is not added,
                    // so the containers alone must cover itemCount.
                    if (RemoteCraftingUtils.SearchNearbyContainers(localPlayerFromWorld, itemStack.itemValue, distance).Sum(y => y.count) >= itemCount)
                    {
                        __result = true;
                    }
                    else
                    {
                        __result = false;
                    }
                }
            }
        }
        [HarmonyPatch(typeof(ItemActionRepair))]
        [HarmonyPatch("removeRequiredItem")]
        public class RemoveRequiredItem
        {
            /// <summary>
            /// Sets __result false first; when the flag is off the original runs and sets its own
            /// result. When it is on, the toolbelt is tried, then the backpack (the || runs the bag
            /// only if the toolbelt fails), and each must hold the full count alone.
            /// </summary>
            static bool Prefix(ref bool __result, ItemActionRepair __instance, ItemInventoryData _data, ItemStack _itemStack)
            {
                __result = false;
                if (!ConfigFunction.config.blockUpgradeRepair.ReadFromContainers) return true;

                if ((_data.holdingEntity.inventory.GetItemCount(_itemStack.itemValue) >= _itemStack.count && _data.holdingEntity.inventory.DecItem(_itemStack.itemValue, _itemStack.count, false, null) == _itemStack.count)||
                    (_data.holdingEntity.bag.GetItemCount(_itemStack.itemValue) >= _itemStack.count && _data.holdingEntity.bag.DecItem(_itemStack.itemValue, _itemStack.count, false, null) == _itemStack.count))
                {
                    __result = true;
                    return false;
                }

                //Remotecrafting start
                EntityAlive primaryPlayer = (EntityAlive)GameManager.Instance.World.GetPrimaryPlayer();
                float distance = 30f;
                string distanceSetting = ConfigFunction.config.blockUpgradeRepair.Distance;
                if (!string.IsNullOrEmpty(distanceSetting))
                {
                    distance = StringParsers.ParseFloat(distanceSetting);
                }
                var tileEntities = RemoteCraftingUtils.GetTileEntities(primaryPlayer, distance);

                //UseMats
                int quantitytouse = _itemStack.count;
                foreach (var tileEntity in tileEntities)
                {
                    if (quantitytouse <= 0)
                        break;
                    ITileEntityLootable container;
                    if (tileEntity.TryGetSelfOrFeature(out container) && container.HasItem(_itemStack.itemValue))
                    {
                        for (int i = 0; i < container.items.Length; i++)
                        {
                            ItemStack itemS = container.items[i];
                            if (!itemS.IsEmpty() && itemS.itemValue.ItemClass == _itemStack.itemValue.ItemClass)
                            {
                                if (itemS.count >= quantitytouse)
                                {
                                    itemS.count -= quantitytouse;
                                    quantitytouse = 0;
                                }
                                else
                                {
                                    do
                                    {
                                        --itemS.count;
                                        --quantitytouse;
                                        if (itemS.count <= 0)
                                            break;
                                    } while (quantitytouse >= 0);
                                }
                                if (itemS.count < 1)
                                {
                                    container.UpdateSlot(i, ItemStack.Empty.Clone());
                                }
                                else
                                {
                                    container.UpdateSlot(i, itemS);
                                }
                                container.SetModified();
                            }
                        }
                    }
                }
                __result = true;
                return false;
            }
        }
        [HarmonyPatch(typeof(ItemActionRepair))]
        [HarmonyPatch("canRemoveRequiredItem")]
        public class CanRemoveRequiredItem
        {
            /// <summary>
            /// Enemy check uses a fixed radius of 30 rather than DistanceEnemy. Returning true
            /// there, or when the flag is off, lets the original method run and set the result, so
            /// the tooltip alone does not block the action.
            /// </summary>
            static bool Prefix(ref bool __result, ItemActionRepair __instance, ItemInventoryData _data, ItemStack _itemStack)
            {
                __result = false;
                EntityPlayerLocal localPlayerFromWorld = GameManager.Instance.World.GetPrimaryPlayer();
                if (ConfigFunction.config.blockUpgradeRepair.BlockOnNearbyEnemies)
                {
                    if (RemoteCraftingUtils.IsEnemyNearby(_data.holdingEntity, 30))
                    {
                        GameManager.ShowTooltip(localPlayerFromWorld, Localization.Get("xuiCraftFromContainersSCore", false));
                        return true;
                    }
                }
                if (!ConfigFunction.config.blockUpgradeRepair.ReadFromContainers) return true;

                
                // Either the toolbelt or the backpack alone must hold the full count; the two are
                // not added together.
                if (_data.holdingEntity.inventory.GetItemCount(_itemStack.itemValue) >= _itemStack.count || _data.holdingEntity.bag.GetItemCount(_itemStack.itemValue) >= _itemStack.count)
                {
                    __result = true;
                    return false;
                }

                //Remotecrafting start
                float distance = 30f;
                string distanceSetting = ConfigFunction.config.blockUpgradeRepair.Distance;
                if (!string.IsNullOrEmpty(distanceSetting))
                {
                    distance = StringParsers.ParseFloat(distanceSetting);
                }
                // Nearby containers count as available here only when together they hold the
                // required count.
                if (RemoteCraftingUtils.SearchNearbyContainers(localPlayerFromWorld, _itemStack.itemValue, distance).Sum(y => y.count) < _itemStack.count)
                {
                    // Returns with __result still false from the start of the method, so the item
                    // counts as unavailable and the original is skipped.
                    return false;
                }
                __result = true;
                return false;
            }
        }
    }
}
