/*
 * Covers the edge cases of the same features. These are switches turned off, an empty distance,
 * ingredients spread over several places, how much fuel a workstation tick may burn, and which
 * crates respawn. They also cover counting during upgrades, refusing to pick up storage that is
 * not empty, and the broadcast manager's lifetime. The tests share the "Mod" collection with
 * ModJobTests and change ConfigFunction.config and other game statics directly.
 */
using System.Collections.Generic;
using UnityEngine;
using WELDAZO;
using Xunit;
using static ModTests.ModGame;

namespace ModTests
{
    [Collection("Mod")]
    public class ModRuleTests
    {
        /// <summary>
        /// Asking for ModLoad makes xUnit hand over the collection's fixture, so the mod is loaded
        /// before these tests even though the value is not kept.
        /// </summary>
        public ModRuleTests(ModLoad load)
        {
        }

        /// <summary>
        /// Registers block type 2, whose upgrade costs count wood. Returns a repair action,
        /// inventory data held by the game's player, and a value of that block.
        /// </summary>
        static (ItemActionRepair, ItemInventoryData, BlockValue) Upgrade(ModGame game, int count)
        {
            var block = new Block();
            block.Properties.Values["UpgradeBlock.Item"] = "resourceWood";
            block.Properties.Values["UpgradeBlock.ItemCount"] = count.ToString();
            Block.list[2] = block;
            return (new ItemActionRepair(), new ItemInventoryData { holdingEntity = game.Player }, new BlockValue { type = 2 });
        }

        [Fact]
        public void ContainersAreLeftAloneWhenSwitchedOff()
        {
            var game = new ModGame();
            // With both ReadFromContainers switches off only the bag's 3 wood count, so the 5
            // needed fall short. RemoveItems leaves the chest alone, and the upgrade and repair
            // checks fail.
            ConfigFunction.config.advancedRecipes.ReadFromContainers = false;
            ConfigFunction.config.blockUpgradeRepair.ReadFromContainers = false;
            game.Player.bag.GetSlots()[0] = Stack(Wood, 3);
            TileEntityLootContainer chest = game.Chest(5, Stack(Wood, 4));
            XUiM_PlayerInventory inventory = game.Xui.PlayerInventory;
            var (repair, data, blockValue) = Upgrade(game, 5);

            Assert.Equal(3, inventory.GetItemCount(new ItemValue(Wood)));
            Assert.False(inventory.HasItems(new[] { Stack(Wood, 5) }, 1));
            inventory.RemoveItems(new[] { Stack(Wood, 5) }, 1, new List<ItemStack>());
            Assert.Equal(4, Count(chest.items, Wood));
            Assert.False(repair.CanRemoveRequiredResource(data, blockValue));
            Assert.False(repair.canRemoveRequiredItem(data, Stack(Wood, 2)));

            // A container whose DropBox property is false keeps its items.
            ConfigFunction.config.advancedRecipes.ReadFromContainers = true;
            var block = new Block();
            block.Properties.Values["DropBox"] = "false";
            Block.list[3] = block;
            TileEntityLootContainer box = game.Chest(0, Stack(Wood, 2));
            new XUiC_LootContainer { xui = game.Xui, blockValue = new BlockValue { type = 3 }, localTileEntity = box }.OnClose();
            Assert.Equal(2, Count(box.items, Wood));
        }

        /// <summary>
        /// An empty Distance string falls back to 30 blocks. The chest at 25 counts and the one at
        /// 35 does not, so only 4 wood are seen and the 5-wood upgrade fails.
        /// </summary>
        [Fact]
        public void AnEmptyDistanceReachesThirtyBlocks()
        {
            var game = new ModGame();
            ConfigFunction.config.advancedRecipes.Distance = "";
            ConfigFunction.config.blockUpgradeRepair.Distance = "";
            game.Chest(25, Stack(Wood, 4));
            game.Chest(35, Stack(Wood, 50));
            var (repair, data, blockValue) = Upgrade(game, 5);

            Assert.Equal(4, game.Xui.PlayerInventory.GetItemCount(new ItemValue(Wood)));
            Assert.False(repair.CanRemoveRequiredResource(data, blockValue));
        }

        /// <summary>
        /// Counts add up across the bag (2), the toolbelt (2) and a chest (3) for 7, enough for 5
        /// wood. Adding a stone that exists nowhere makes the whole set fail.
        /// </summary>
        [Fact]
        public void IngredientsAddUpAcrossBagToolbeltAndContainers()
        {
            var game = new ModGame();
            game.Player.bag.GetSlots()[0] = Stack(Wood, 2);
            game.Player.inventory.GetSlots()[0] = Stack(Wood, 2);
            TileEntityLootContainer chest = game.Chest(5, Stack(Wood, 3));
            XUiM_PlayerInventory inventory = game.Xui.PlayerInventory;

            Assert.True(inventory.HasItems(new[] { Stack(Wood, 5) }, 1));
            Assert.False(inventory.HasItems(new[] { Stack(Wood, 5), Stack(Stone, 1) }, 1));
            // A null list for removed stacks is accepted. Taking 5 empties the bag and toolbelt
            // (4) and takes 1 from the chest, leaving 2.
            inventory.RemoveItems(new[] { Stack(Wood, 5) }, 1, null);

            Assert.Equal(0, Count(game.Player.bag.GetSlots(), Wood));
            Assert.Equal(0, Count(game.Player.inventory.GetSlots(), Wood));
            Assert.Equal(2, Count(chest.items, Wood));
        }

        /// <summary>
        /// On a long tick, a station with work burns fuel only for that work. A short tick is not
        /// trimmed, and an idle station is not trimmed even on the long tick.
        /// </summary>
        [Fact]
        public void OnlyALongTickOfAWorkstationWithWorkIsCapped()
        {
            var game = new ModGame();
            var working = new TileEntityWorkstation
            {
                IsBurning = true,
                fuelTimeLeft = 1000f,
                queue = new[] { new RecipeQueueItem { Multiplier = 1, OneItemCraftTime = 5f, CraftingTimeLeft = 5f, IsCrafting = true } },
            };
            var idle = new TileEntityWorkstation { IsBurning = true, fuelTimeLeft = 1000f, queue = new[] { new RecipeQueueItem() } };

            // 2 world ticks are 7.2 game seconds: a short tick burns all of it, past the 5 s of work.
            game.World.worldTime = 2;
            working.UpdateTick(game.World);
            idle.UpdateTick(game.World);
            Assert.Equal(1000f - 7.2f, working.fuelTimeLeft, 2);

            // A station lit with nothing to do keeps burning for the whole time.
            game.World.worldTime = 30;
            idle.UpdateTick(game.World);
            // The idle station burned 7.2 s on the first tick and 28 more ticks (100.8 s) on this
            // one, 108 s in all.
            Assert.Equal(1000f - 108f, idle.fuelTimeLeft, 2);
            Assert.True(idle.IsBurning);
        }

        /// <summary>
        /// LootRespawnDays is 1 and world time 100000 is well past it, yet two containers stay
        /// touched. One is player storage, and the other is a crate that still holds an item. The
        /// crate's activation text is the plain touched tooltip, with no respawn time.
        /// </summary>
        [Fact]
        public void LootRespawnSkipsPlayerStorageAndFullCrates()
        {
            var game = new ModGame();
            GamePrefs.Set(EnumGamePrefs.LootRespawnDays, 1);
            Localization.dictionary["lootTooltipTouched"] = "Searched";
            var storage = new TileEntityLootContainer(2) { bTouched = true, bPlayerStorage = true, worldTimeTouched = 1000 };
            var full = new TileEntityLootContainer(2) { worldPos = new Vector3i(1, 0, 0), bTouched = true, worldTimeTouched = 1000 };
            full.items[0] = Stack(Wood, 1);
            game.World.tileEntities.Add(full);

            Assert.Equal("Searched", new BlockLoot().GetActivationText(game.World, default(BlockValue), 0, full.worldPos, game.Player));
            game.World.worldTime = 100000;
            storage.UpdateTick(game.World);
            full.UpdateTick(game.World);
            Assert.True(storage.bTouched && full.bTouched);
        }

        /// <summary>
        /// Toolbelt 2 plus bag 8 gives 10. The upgrade takes 5 and a repair takes 3, leaving 2, so
        /// each amount is removed once and not once per place searched.
        /// </summary>
        [Fact]
        public void UpgradeAndRepairTakeTheCountOnceWhenToolbeltOrBagHoldPartOfIt()
        {
            var game = new ModGame();
            game.Player.inventory.GetSlots()[0] = Stack(Wood, 2);
            game.Player.bag.GetSlots()[0] = Stack(Wood, 8);
            var (repair, data, blockValue) = Upgrade(game, 5);
            int Carried() => Count(game.Player.inventory.GetSlots(), Wood) + Count(game.Player.bag.GetSlots(), Wood);

            Assert.True(repair.RemoveRequiredResource(data, blockValue));
            Assert.Equal(5, Carried());
            Assert.True(repair.removeRequiredItem(data, Stack(Wood, 3)));
            Assert.Equal(2, Carried());

            // The expected 11 only works out if the 2 left are on the toolbelt: 2 + the new 1 in
            // the bag + 8 in the chest. After the 5-wood upgrade 6 remain, too few for 10.
            game.Player.bag.GetSlots()[0] = Stack(Wood, 1);
            TileEntityLootContainer chest = game.Chest(5, Stack(Wood, 8));
            Assert.True(repair.RemoveRequiredResource(data, blockValue));
            Assert.Equal(11 - 5, Carried() + Count(chest.items, Wood));
            Assert.False(repair.canRemoveRequiredItem(data, Stack(Wood, 10)));
        }

        /// <summary>
        /// A chest 2 blocks away still holds wood, so the take command is refused with the
        /// ttPlayerStorageNotEmpty tooltip key.
        /// </summary>
        [Fact]
        public void PickingUpAPlayerStorageThatStillHoldsItemsIsRefused()
        {
            var game = new ModGame();
            TileEntityLootContainer chest = game.Chest(2, Stack(Wood, 1));
            WELDAZO.Functions.BlockCmd.ExecuteTakeCmd(0, chest.worldPos, default(BlockValue), game.Player);
            Assert.Equal(new[] { "ttPlayerStorageNotEmpty" }, game.Player.tooltips);
        }

        /// <summary>
        /// StartGame creates the Broadcastmanager instance, and unloading the world removes it
        /// again.
        /// </summary>
        [Fact]
        public void GameStartCreatesTheBroadcastManagerAndWorldUnloadCleansItUp()
        {
            var game = new ModGame();
            new GameStateManager().StartGame(true);
            Assert.True(Broadcastmanager.HasInstance);
            game.World.UnloadWorld(true);
            Assert.False(Broadcastmanager.HasInstance);
        }
    }
}
