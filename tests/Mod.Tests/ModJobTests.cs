/*
 * Exercises the mod's features through a ModGame world: loading settings, item descriptions,
 * crafting and block upgrades that draw on nearby containers, drop boxes, slot locking, loot
 * respawn and workstation fuel. All tests share the "Mod" collection, so xUnit creates the ModLoad
 * fixture once for the collection and does not run these tests in parallel with each other. Every
 * test after the first builds a new ModGame and then calls the patched game classes directly,
 * reading results from their public fields. The first test pins the default ranges that the later
 * distances are measured against: 10 blocks for recipes and 40 for upgrade and repair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WELDAZO;
using Xunit;
using static ModTests.ModGame;

namespace ModTests
{
    [Collection("Mod")]
    public class ModJobTests
    {
        /// <summary>
        /// Shared fixture handed in by xUnit; it holds the settings text written on the first load
        /// and the mod directory that settings.json lives in.
        /// </summary>
        readonly ModLoad load;

        public ModJobTests(ModLoad load)
        {
            this.load = load;
        }

        /// <summary>
        /// Checks the defaults written on first load, then rewrites settings.json twice and reloads
        /// it. LockButtons becomes KeyCode values in the order written, with 308 paired to LeftAlt
        /// and 306 to LeftControl, and the border colour becomes four bytes.
        /// </summary>
        [Fact]
        public void FirstLoadWritesDefaultSettingsAndALaterLoadReadsTheFile()
        {
            // FirstSettings is the JSON text as written when no settings file existed; distances
            // and key codes are stored there as strings and ReadFromContainers as a JSON boolean.
            JObject first = JObject.Parse(load.FirstSettings);
            Assert.Equal("308", (string)first["lockesSlots"]["LockButtons"]);
            Assert.Equal("212 196 0 255", (string)first["lockesSlots"]["LockedSlotsIconColor"]);
            Assert.True((bool)first["advancedRecipes"]["ReadFromContainers"]);
            Assert.Equal("10", (string)first["advancedRecipes"]["Distance"]);
            Assert.Equal("40", (string)first["blockUpgradeRepair"]["Distance"]);

            // Only these two keys change; the rest of the default object is written back
            // unchanged.
            first["lockesSlots"]["LockButtons"] = "308 306";
            first["lockesSlots"]["LockedSlotsBorderColor"] = "1 2 3 4";
            File.WriteAllText(Path.Combine(load.ModDir, "settings.json"), first.ToString());
            // The next game start loads the settings again (the watcher does too, where Mono raises its events).
            ConfigFunction.Load();

            Assert.Equal(new[] { KeyCode.LeftAlt, KeyCode.LeftControl }, LockesSlotsPatches.quickLockHotkeys);
            Assert.Equal(new Color32(1, 2, 3, 4), LockesSlotsPatches.lockBorderColor);

            first["lockesSlots"]["LockButtons"] = "306  308 ";   // extra spaces are skipped
            first["lockesSlots"]["LockedSlotsBorderColor"] = "5  6 7 8";
            File.WriteAllText(Path.Combine(load.ModDir, "settings.json"), first.ToString());
            ConfigFunction.Load();

            // Swapping the numbers swaps the keys, so the list keeps the written order and is not
            // sorted.
            Assert.Equal(new[] { KeyCode.LeftControl, KeyCode.LeftAlt }, LockesSlotsPatches.quickLockHotkeys);
            Assert.Equal(new Color32(5, 6, 7, 8), LockesSlotsPatches.lockBorderColor);
        }

        /// <summary>
        /// The description joins three parts with newlines: the item's own text, the localized
        /// repair tool names and the localized crafting areas, each label wrapped in green colour
        /// tags. An empty craftingArea shows up under the Backpack key, and the forge recipe marked
        /// wildcardForgeCategory is left out of the list.
        /// </summary>
        [Fact]
        public void ItemDescriptionNamesTheRepairToolAndTheCraftingStations()
        {
            var game = new ModGame();
            ItemClass axe = ItemClass.list[Axe];
            axe.DescriptionKey = "meleeToolAxeDesc";
            axe.RepairTools = new[] { new DataItem<string>("resourceWood") };
            foreach (var (key, text) in new[] { ("meleeToolAxeDesc", "Chops trees."), ("RepairWithName", "Repair with"),
                ("resourceWood", "Wood"), ("AreaName", "Crafted in"), ("Backpack", "Backpack"), ("workbench", "Workbench") })
                Localization.dictionary[key] = text;
            XUiM_Recipes.recipes.Add(new Recipe { itemValueType = Axe, craftingArea = "" });
            XUiM_Recipes.recipes.Add(new Recipe { itemValueType = Axe, craftingArea = "workbench" });
            XUiM_Recipes.recipes.Add(new Recipe { itemValueType = Axe, craftingArea = "forge", wildcardForgeCategory = true });
            var window = new XUiC_ItemInfoWindow { itemClass = axe, itemStack = Stack(Axe, 1) };

            string value = null;
            Assert.True(window.GetBindingValueInternal(ref value, "itemdescription"));

            Assert.Equal("Chops trees.\n[00ff00]Repair with[-]: Wood\n[00ff00]Crafted in[-]: Backpack, Workbench", value);
        }

        /// <summary>
        /// The player carries 1 wood and a chest 5 blocks away holds 4, so every count sees 1 + 4 =
        /// 5. The chest at 50 blocks is outside the 10-block recipe range and adds nothing.
        /// </summary>
        [Fact]
        public void CraftingCountsShowsAndTakesIngredientsFromNearbyContainers()
        {
            var game = new ModGame();
            game.Player.bag.GetSlots()[0] = Stack(Wood, 1);
            TileEntityLootContainer chest = game.Chest(5, Stack(Wood, 4));
            TileEntityLootContainer far = game.Chest(50, Stack(Wood, 100));
            XUiM_PlayerInventory inventory = game.Xui.PlayerInventory;
            var list = new XUiC_RecipeList { xui = game.Xui };
            // A recipe needing 5 wood is craftable with exactly the 5 in reach, so
            // BuildRecipeInfosList lists it.
            XUiM_Recipes.recipes.Add(new Recipe { itemValueType = Axe, ingredients = { Stack(Wood, 5) } });
            var entry = new XUiC_IngredientEntry
            {
                xui = game.Xui,
                WindowGroup = new XUiWindowGroup { Controller = new XUiController() },
                ingredient = Stack(Wood, 2),
                craftCountControl = new XUiC_RecipeCraftCount { Count = 3 },
            };

            Assert.Equal(5, inventory.GetItemCount(new ItemValue(Wood)));
            Assert.Equal(5, inventory.GetAllItemStacks().Sum(s => s.count));
            list.BuildRecipeInfosList(game.Player.bag.GetSlots().ToList());
            Assert.Single(list.craftableRecipes);
            string value = null;
            // haveneedcount shows available over needed: 2 wood per craft times a craft count of 3
            // gives 6, so the text is 5/6.
            entry.GetBindingValueInternal(ref value, "haveneedcount");
            Assert.Equal("5/6", value);
            // HasItems multiplies each stack by the count: 2 x 2 = 4 fits in 5, but 3 x 2 = 6 does
            // not.
            Assert.True(inventory.HasItems(new[] { Stack(Wood, 2) }, 2));
            Assert.False(inventory.HasItems(new[] { Stack(Wood, 3) }, 2));

            var removed = new List<ItemStack>();
            // Removing 4 takes the bag's 1 and 3 from the near chest, leaving it 1. The far chest
            // is untouched, and the removed list records all 4.
            inventory.RemoveItems(new[] { Stack(Wood, 2) }, 2, removed);
            Assert.Equal(0, Count(game.Player.bag.GetSlots(), Wood));
            Assert.Equal(1, Count(chest.items, Wood));
            Assert.Equal(100, Count(far.items, Wood));
            Assert.Equal(4, removed.Sum(s => s.count));
        }

        /// <summary>
        /// The block's upgrade needs 5 wood and the player carries none, so all of it comes from
        /// the chest 30 blocks off, inside the 40-block upgrade range.
        /// </summary>
        [Fact]
        public void RepairAndUpgradeTakeResourcesFromNearbyContainersUnlessAnEnemyIsNear()
        {
            var game = new ModGame();
            var block = new Block();
            block.Properties.Values["UpgradeBlock.Item"] = "resourceWood";
            block.Properties.Values["UpgradeBlock.ItemCount"] = "5";
            Block.list[2] = block;
            var blockValue = new BlockValue { type = 2 };
            TileEntityLootContainer chest = game.Chest(30, Stack(Wood, 8));
            var repair = new ItemActionRepair();
            var data = new ItemInventoryData { holdingEntity = game.Player };

            Assert.True(repair.CanRemoveRequiredResource(data, blockValue));
            Assert.True(repair.RemoveRequiredResource(data, blockValue));
            Assert.Equal(3, Count(chest.items, Wood));
            // The harvesting entry records the taken amount as a negative count, here -5.
            Assert.Equal(-5, game.Player.harvestingItems.Single().count);
            // canRemoveRequiredItem and removeRequiredItem work on a single stack, so repairing
            // with 2 leaves 3 - 2 = 1 in the chest.
            Assert.True(repair.canRemoveRequiredItem(data, Stack(Wood, 2)));
            Assert.True(repair.removeRequiredItem(data, Stack(Wood, 2)));
            Assert.Equal(1, Count(chest.items, Wood));

            // With the enemy check on, an enemy 20 blocks away blocks the upgrade even though the
            // chest is refilled to 8, and the player gets exactly one tooltip.
            ConfigFunction.config.blockUpgradeRepair.BlockOnNearbyEnemies = true;
            game.World.Entities.Add(new EntityEnemy { position = new Vector3(0, 0, 20) });
            chest.items[0] = Stack(Wood, 8);
            Assert.False(repair.CanRemoveRequiredResource(data, blockValue));
            Assert.Single(game.Player.tooltips);
        }

        /// <summary>
        /// Block type 3 carries DropBox=true, the drop box sits at the player's position and a
        /// chest 4 blocks off already holds wood. Closing the window moves the 3 wood into that
        /// chest (1 + 3 = 4) and marks the box modified. The stone stays in the box, since the
        /// chest holds no stone.
        /// </summary>
        [Fact]
        public void ClosingADropBoxMovesItsItemsIntoNearbyContainers()
        {
            var game = new ModGame();
            var dropBlock = new Block();
            dropBlock.Properties.Values["DropBox"] = "true";
            Block.list[3] = dropBlock;
            TileEntityLootContainer dropBox = game.Chest(0, Stack(Wood, 3), Stack(Stone, 2));
            TileEntityLootContainer chest = game.Chest(4, Stack(Wood, 1));
            var window = new XUiC_LootContainer { xui = game.Xui, blockValue = new BlockValue { type = 3 }, localTileEntity = dropBox };

            window.OnClose();

            Assert.Equal(0, Count(dropBox.items, Wood));
            Assert.Equal(2, Count(dropBox.items, Stone));
            Assert.Equal(4, Count(chest.items, Wood));
            Assert.True(dropBox.bModified);
        }

        /// <summary>
        /// Slot locking is driven by static fields on LockesSlotsPatches, set here directly instead
        /// of loaded. After Init, a lock made in a window shows up only in that window's own
        /// controls' LockedSlots array.
        /// </summary>
        [Fact]
        public void HoldingTheLockKeysWhilePressingASlotLocksItInItsWindowAndLockedSlotsTakeTheConfiguredColours()
        {
            var game = new ModGame();
            LockesSlotsPatches.quickLockHotkeys = new[] { KeyCode.LeftAlt };
            LockesSlotsPatches.lockIconColor = new Color32(212, 196, 0, 255);
            LockesSlotsPatches.lockBorderColor = new Color32(0, 255, 0, 255);
            LockesSlotsPatches.Enabled = LockesSlotsPatches.ShowIconColor = LockesSlotsPatches.ShowBorderColor = true;
            LockesSlotsPatches.lockModeIconVisible = false;
            var grid = new XUiC_Backpack();
            for (int i = 0; i < 2; i++)
            {
                var slot = new XUiC_ItemStack { xui = game.Xui };
                slot.Children.Add(new XUiController { ViewComponent = new XUiV_Sprite { ID = "iconSlotLock" } });
                grid.Children.Add(slot);
            }
            var controls = new XUiC_ContainerStandardControls();
            controls.Children.Add(new XUiController { ViewComponent = new XUiView { ID = "btnToggleLockMode" } });
            var window = new XUiC_BackpackWindow { Children = { grid, controls } };
            window.Init();
            var slots = grid.GetItemStackControllers().Cast<XUiC_ItemStack>().ToArray();

            // Without a held hotkey a press does not lock. Once LeftAlt is among UICamera's held
            // keys, the same press locks slot 0 and plays one click sound.
            slots[0].Pressed(0);
            Assert.False(slots[0].UserLockedSlot);
            UICamera.heldKeys.Add(KeyCode.LeftAlt);
            slots[0].Pressed(0);
            Assert.True(slots[0].UserLockedSlot);
            Assert.Equal(new[] { true, false }, controls.LockedSlots);
            Assert.Equal(1, game.Xui.clickSoundsPlayed);

            // OnOpen paints the lock icon with the configured icon colour, as seen on the unlocked
            // slot 1, and hides the lock-mode toggle, as lockModeIconVisible is false.
            window.OnOpen();
            Assert.Equal(new Color32(212, 196, 0, 255), ((XUiV_Sprite)slots[1].GetChildById("iconSlotLock").ViewComponent).Color);
            Assert.False(controls.GetChildById("btnToggleLockMode").ViewComponent.IsVisible);
            // Only the locked slot takes the configured border colour; the other keeps
            // XUiC_ItemStack.normalBorderColor.
            slots[0].updateBorderColor();
            slots[1].updateBorderColor();
            Assert.Equal(new Color32(0, 255, 0, 255), slots[0].selectionBorderColor);
            Assert.Equal(XUiC_ItemStack.normalBorderColor, slots[1].selectionBorderColor);

            // A second window with three slots has its own controls. Pressing its slot 2 while
            // LeftAlt is still held locks that slot only there, and the backpack's array stays as
            // it was.
            var loot = new XUiC_LootContainer();
            for (int i = 0; i < 3; i++)
            {
                loot.Children.Add(new XUiC_ItemStack { xui = game.Xui });
            }
            var lootControls = new XUiC_ContainerStandardControls();
            new XUiC_LootWindow { Children = { loot, lootControls } }.Init();
            ((XUiC_ItemStack)loot.GetItemStackControllers()[2]).Pressed(0);
            Assert.Equal(new[] { false, false, true }, lootControls.LockedSlots);
            Assert.Equal(new[] { true, false }, controls.LockedSlots);
        }

        /// <summary>
        /// With LootRespawnDays at 2 and 24000 world ticks a day (1000 an hour), a crate touched at
        /// 53000 (day 3, hour 5) respawns 48000 ticks later.
        /// </summary>
        [Fact]
        public void LootContainersShowTheirRespawnTimeAndAreResetAfterLootRespawnDays()
        {
            var game = new ModGame();
            GamePrefs.Set(EnumGamePrefs.LootRespawnDays, 2);
            Localization.dictionary["LootRespawnDays"] = "Respawns on day {0}, hour {1}";
            // Touched on day 3 at hour 5.
            var crate = new TileEntityLootContainer(2) { worldPos = new Vector3i(0, 0, 50), bTouched = true, bWasTouched = true, worldTimeTouched = 53000 };
            game.World.tileEntities.Add(crate);

            // The activation text fills the localized format with the respawn day and hour: 3 + 2
            // = day 5, still hour 5.
            Assert.Equal("Respawns on day 5, hour 5", new BlockLoot().GetActivationText(game.World, default(BlockValue), 0, crate.worldPos, game.Player));

            // An hour short of the full 48000 the crate stays touched. At exactly 48000 it is
            // reset and marked modified, its tick time is set to now and its tick counter is
            // cleared.
            game.World.worldTime = 53000 + 47000;
            crate.UpdateTick(game.World);
            Assert.True(crate.bTouched);
            game.World.worldTime = 53000 + 48000;
            crate.UpdateTick(game.World);
            Assert.False(crate.bTouched || crate.bWasTouched);
            Assert.True(crate.bModified);
            Assert.Equal(game.World.worldTime, crate.worldTimeTicked);
            Assert.Equal(0, crate.containerTicks);
        }

        /// <summary>
        /// The forge has 1000 s of fuel and one queue item: 4 s left on the current item plus 2
        /// more items of 10 s (Multiplier 3), so 4 + 2 x 10 = 24 s of work.
        /// </summary>
        [Fact]
        public void AWorkstationThatRunsOutOfWorkStopsBurningFuel()
        {
            var game = new ModGame();
            var forge = new TileEntityWorkstation
            {
                IsBurning = true,
                fuelTimeLeft = 1000f,
                queue = new[] { new RecipeQueueItem { Multiplier = 3, OneItemCraftTime = 10f, CraftingTimeLeft = 4f, IsCrafting = true } },
            };
            // 28 world ticks are about 100 game seconds; the queue has 24 s of work left.
            game.World.worldTime = 28;
            // The tick covers about 100 s but burns only the 24 s of work, leaving 976, and the
            // fire goes out once the queue is done.
            forge.UpdateTick(game.World);
            Assert.Equal(976f, forge.fuelTimeLeft, 2);
            Assert.False(forge.IsBurning);

            // The window group does the same on the UI side: a queue with 1 s of crafting left,
            // updated by 2 s, switches the fuel grid off.
            var fuelGrid = new XUiC_WorkstationFuelGrid { isOn = true };
            var queue = new XUiC_CraftingQueue { Children = { new XUiC_RecipeStack { amount = 1, craftingTimeLeft = 1f } } };
            var windowGroup = new XUiC_WorkstationWindowGroup { craftingQueue = queue, fuelWindow = fuelGrid };
            windowGroup.Update(2f);
            Assert.False(fuelGrid.isOn);
        }
    }
}
