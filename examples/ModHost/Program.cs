// Example host: lays out the game's Mods/TM Storage folder, loads the mod the way the game does
// (IModApi.InitMod) and makes a few game calls that the mod's patches change.
using System;
using System.IO;
using UnityEngine;

static class Program
{
    static void Main()
    {
        // The mod finds its folder, and settings.json in it, under the game's working directory.
        string modDir = Path.Combine(Directory.GetCurrentDirectory(), "Mods", "TM Storage");
        Directory.CreateDirectory(modDir);
        File.Copy(typeof(WELDAZO.Init).Assembly.Location, Path.Combine(modDir, "TM.dll"), true);
        // The mod's settings are read when InitMod runs, so that happens in a method of its own.
        Run(modDir);
    }

    static void Run(string modDir)
    {
        IModApi mod = new WELDAZO.Init();
        mod.InitMod(new Mod { Name = "TM Storage", Path = modDir });
        Console.WriteLine("settings: " + Path.Combine(modDir, "settings.json"));

        // A player with empty pockets beside a chest holding 4 wood (item 1).
        ItemClass.list = new[] { null, new ItemClass { Id = 1, Name = "resourceWood" } };
        var world = new World();
        GameManager.Instance = new GameManager { World = world };
        var player = new EntityPlayerLocal { bag = new Bag(8), inventory = new Inventory(4) };
        world.Entities.Add(player);
        var chest = new TileEntityLootContainer(4) { worldPos = new Vector3i(3, 0, 0), bPlayerStorage = true };
        chest.items[0] = new ItemStack(new ItemValue(1), 4);
        world.tileEntities.Add(chest);
        var inventory = new XUiM_PlayerInventory(player);
        var wood = new ItemValue(1);
        Console.WriteLine("wood the player can craft with: " + inventory.GetItemCount(wood));
        Console.WriteLine("has 3 wood: " + inventory.HasItems(new[] { new ItemStack(wood, 3) }, 1));
        inventory.RemoveItems(new[] { new ItemStack(wood, 3) }, 1, null);
        Console.WriteLine("wood left in the chest: " + chest.items[0].count);

        // A burning forge with 24 s of crafting left, ticked after 100 s away.
        var forge = new TileEntityWorkstation
        {
            IsBurning = true,
            fuelTimeLeft = 1000f,
            queue = new[] { new RecipeQueueItem { Multiplier = 3, OneItemCraftTime = 10f, CraftingTimeLeft = 4f, IsCrafting = true } },
        };
        world.worldTime = 28;
        forge.UpdateTick(world);
        Console.WriteLine($"forge fuel left: {forge.fuelTimeLeft} s, burning: {forge.IsBurning}");

        // A touched, empty loot crate, with loot respawning after 2 days.
        GamePrefs.Set(EnumGamePrefs.LootRespawnDays, 2);
        Localization.dictionary["LootRespawnDays"] = "Loot respawns on day {0}, hour {1}";
        var crate = new TileEntityLootContainer(2) { worldPos = new Vector3i(0, 0, 50), bTouched = true, worldTimeTouched = 53000 };
        world.tileEntities.Add(crate);
        Console.WriteLine(new BlockLoot().GetActivationText(world, default(BlockValue), 0, crate.worldPos, player));
    }
}
