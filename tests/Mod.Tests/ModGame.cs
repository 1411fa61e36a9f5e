using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using WELDAZO;
using Xunit;

namespace ModTests
{
    /// <summary>The mod patches the game process-wide, so its tests run one at a time.</summary>
    [CollectionDefinition("Mod")]
    public class ModCollection : ICollectionFixture<ModLoad>
    {
    }

    /// <summary>Loads the mod once, as the game does: Mods/TM Storage holds TM.dll, then InitMod.</summary>
    public class ModLoad
    {
        public readonly string ModDir;
        public string FirstSettings;

        public ModLoad()
        {
            // A GUID-named folder gives each run an empty user data folder, so no settings.json
            // from an earlier run exists.
            GameIO.UserGameDataDir = Path.Combine(Path.GetTempPath(), "tm-mod-" + Guid.NewGuid().ToString("N"));
            ModDir = Path.Combine(GameIO.UserGameDataDir, "Mods", "TM Storage");
            Directory.CreateDirectory(ModDir);
            File.Copy(typeof(Init).Assembly.Location, Path.Combine(ModDir, "TM.dll"));
            Load();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Load()
        {
            ((IModApi)new Init()).InitMod(new Mod { Name = "TM Storage", Path = ModDir });
            // FirstSettings keeps the file as it stood right after the first load, before any test
            // changes it.
            FirstSettings = File.ReadAllText(Path.Combine(ModDir, "settings.json"));
        }
    }

    /// <summary>A fresh stand-in game: a world, a player with a bag and toolbelt, and the mod's settings.</summary>
    public class ModGame
    {
        public const int Wood = 11, Stone = 12, Axe = 13;
        public readonly World World = new World();
        public readonly EntityPlayerLocal Player = new EntityPlayerLocal { bag = new Bag(4), inventory = new Inventory(4) };
        public readonly XUi Xui = new XUi();

        public ModGame()
        {
            // These lists are static and shared by every test, so each ModGame replaces them; the
            // ids 11 to 13 fit the 20 entries.
            Block.list = new Block[10];
            ItemClass.list = new ItemClass[20];
            ItemClass.list[Wood] = new ItemClass { Id = Wood, Name = "resourceWood" };
            ItemClass.list[Stone] = new ItemClass { Id = Stone, Name = "resourceRockSmall" };
            ItemClass.list[Axe] = new ItemClass { Id = Axe, Name = "meleeToolAxe" };
            // Recipes, localization entries and held keys are static too, so they are cleared to
            // stop one test's state reaching the next.
            XUiM_Recipes.recipes.Clear();
            Localization.dictionary.Clear();
            UICamera.heldKeys.Clear();
            GamePrefs.Set(EnumGamePrefs.LootRespawnDays, 0);
            GameManager.Instance = new GameManager { World = World };
            World.Entities.Add(Player);
            // The constructor captures Player.bag and Player.inventory, so it must run after the
            // field initializer has set them.
            Xui.PlayerInventory = new XUiM_PlayerInventory(Player);
            // GetUIForPlayer returns Player.PlayerUI, so this assignment lets mod code get from
            // the player back to this XUi.
            Player.PlayerUI = Xui.playerUI = new LocalPlayerUI { xui = Xui, entityPlayer = Player };
            // config is shared static state, so each test sets these fields again; the distances
            // are given as strings.
            Config config = ConfigFunction.config;
            config.advancedRecipes.ReadFromContainers = true;
            config.advancedRecipes.Distance = "10";
            config.blockUpgradeRepair.ReadFromContainers = true;
            config.blockUpgradeRepair.Distance = "40";
            config.blockUpgradeRepair.BlockOnNearbyEnemies = false;
            config.blockUpgradeRepair.DistanceEnemy = "30";
        }

        public static ItemStack Stack(int id, int count) => new ItemStack(new ItemValue(id), count);

        /// <summary>A container x blocks from the player, holding the given stacks.</summary>
        public TileEntityLootContainer Chest(int x, params ItemStack[] stacks)
        {
            var chest = new TileEntityLootContainer(4) { worldPos = new Vector3i(x, 0, 0), bPlayerStorage = true };
            // More stacks than chest.items holds make CopyTo throw.
            stacks.CopyTo(chest.items, 0);
            World.tileEntities.Add(chest);
            return chest;
        }

        /// <summary>
        /// Only non-empty slots with the given type count, e.g. slots of Wood 5, Stone 2 and Wood 3
        /// give 8 for Wood.
        /// </summary>
        public static int Count(ItemStack[] slots, int id) => slots.Where(s => !s.IsEmpty() && s.itemValue.type == id).Sum(s => s.count);
    }
}
