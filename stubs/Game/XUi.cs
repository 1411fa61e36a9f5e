// Stand-in for the game (its own assembly): the XUi user interface controllers, the player's UI and
// inventory model. Only the members the mod uses, doing the game's plain work on their own state.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public delegate void XUiEvent_OnPressEventHandler(XUiController _sender, int _mouseButton);

public class XUiView
{
    public string ID;
    public bool IsVisible { get; set; } = true;
}

public class XUiV_Sprite : XUiView
{
    public Color32 Color { get; set; } = new Color32(255, 255, 255, 255);
}

public class XUiWindowGroup
{
    public XUiController Controller;
}

public class XUiController
{
    public XUi xui;
    public XUiWindowGroup WindowGroup;
    public XUiView ViewComponent;
    public readonly List<XUiController> Children = new List<XUiController>();

    public event XUiEvent_OnPressEventHandler OnPress;

    /// <summary>A mouse press on this controller.</summary>
    public void Pressed(int _mouseButton) => OnPress?.Invoke(this, _mouseButton);

    public T GetChildByType<T>() where T : XUiController
    {
        foreach (XUiController child in Children)
        {
            if (child is T found) return found;
            T inner = child.GetChildByType<T>();
            if (inner != null) return inner;
        }
        return null;
    }

    public XUiController GetChildById(string _id)
    {
        foreach (XUiController child in Children)
        {
            if (child.ViewComponent?.ID == _id) return child;
            XUiController inner = child.GetChildById(_id);
            if (inner != null) return inner;
        }
        return null;
    }

    public virtual void Init()
    {
        foreach (XUiController child in Children) child.Init();
    }

    public virtual void OnOpen()
    {
    }

    public virtual void OnClose()
    {
    }
}

public class XUi
{
    public LocalPlayerUI playerUI;
    public XUiM_PlayerInventory PlayerInventory;
    public readonly List<XUiController> controllers = new List<XUiController>();
    public int clickSoundsPlayed;

    /// <summary>
    /// This stub only counts calls in clickSoundsPlayed for tests to read, while the game plays the
    /// menu click sound.
    /// </summary>
    public void PlayMenuClickSound() => clickSoundsPlayed++;

    public T GetChildByType<T>() where T : XUiController =>
        controllers.OfType<T>().FirstOrDefault() ?? controllers.Select(c => c.GetChildByType<T>()).FirstOrDefault(c => c != null);
}

public class GUIWindowManager
{
    /// <summary>
    /// Empty in this stub, so no window opens, unlike the game, where Open shows the named window.
    /// </summary>
    public void Open(string _windowName, bool _bModal, bool _bIsNotEscClosable = false, bool _bCloseAllOpenWindows = true)
    {
    }
}

public class LocalPlayerUI
{
    public XUi xui;
    public EntityPlayerLocal entityPlayer;
    public GUIWindowManager windowManager = new GUIWindowManager();

    public static LocalPlayerUI GetUIForPlayer(EntityPlayerLocal _player) => _player.PlayerUI;
}

public delegate void TimerEventHandler(TimerEventData _timerData);

public class TimerEventData
{
    public event TimerEventHandler Event;
}

public class XUiC_Timer : XUiController
{
    /// <summary>
    /// Empty in this stub, so no countdown runs and the event in _eventData is never raised, unlike
    /// the game's timer.
    /// </summary>
    public void SetTimer(float _time, TimerEventData _eventData)
    {
    }
}

public class XUiC_ItemStack : XUiController
{
    public static readonly Color32 normalBorderColor = new Color32(255, 255, 255, 0);

    public ItemStack ItemStack = ItemStack.Empty.Clone();
    public Color32 selectionBorderColor;

    public bool UserLockedSlot { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void updateBorderColor()
    {
        selectionBorderColor = normalBorderColor;
    }
}

public class XUiC_ContainerStandardControls : XUiController
{
    /// <summary>Which slots the stash and sort buttons leave alone.</summary>
    public bool[] LockedSlots = new bool[0];
}

public class XUiC_ItemStackGrid : XUiController
{
    public XUiController[] GetItemStackControllers() => Children.OfType<XUiC_ItemStack>().ToArray<XUiController>();

    public ItemStack[] GetSlots() => Children.OfType<XUiC_ItemStack>().Select(c => c.ItemStack).ToArray();

    public bool[] GetLockedSlots() => Children.OfType<XUiC_ItemStack>().Select(c => c.UserLockedSlot).ToArray();
}

public class XUiC_Backpack : XUiC_ItemStackGrid
{
}

public class XUiC_VehicleContainer : XUiC_ItemStackGrid
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Init() => base.Init();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnOpen() => base.OnOpen();

    public void UpdateLockedSlots(XUiC_ContainerStandardControls _controls) => _controls.LockedSlots = GetLockedSlots();
}

public class XUiC_LootContainer : XUiC_ItemStackGrid
{
    public BlockValue blockValue;
    public ITileEntityLootable localTileEntity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnClose()
    {
        base.OnClose();
        if (localTileEntity is TileEntity te) te.bUserAccessing = false;
        localTileEntity = null;
    }
}

public class XUiC_WorkstationInputGrid : XUiC_ItemStackGrid
{
    public int GetItemCount(ItemValue _itemValue) =>
        GetSlots().Where(s => !s.IsEmpty() && s.itemValue.type == _itemValue.type).Sum(s => s.count);
}

public class XUiC_WorkstationMaterialInputGrid : XUiC_WorkstationInputGrid
{
    /// <summary>The weight of input made of the given forge material.</summary>
    public int GetWeight(string _material) =>
        GetSlots().Where(s => !s.IsEmpty() && s.itemValue.ItemClass.MadeOfMaterial.ForgeCategory.EqualsCaseInsensitive(_material))
            .Sum(s => s.count * s.itemValue.ItemClass.GetWeight());
}

public class XUiC_WorkstationFuelGrid : XUiC_ItemStackGrid
{
    public bool isOn;

    public void TurnOff() => isOn = false;
}

public class XUiC_RecipeStack : XUiController
{
    public float craftingTimeLeft;
    public int amount;

    public bool IsCrafting => amount > 0;
}

public class XUiC_CraftingQueue : XUiController
{
    public XUiC_RecipeStack[] GetRecipesToCraft() => Children.OfType<XUiC_RecipeStack>().ToArray();
}

public class XUiC_WorkstationWindowGroup : XUiController
{
    public XUiC_CraftingQueue craftingQueue;
    public XUiC_WorkstationInputGrid inputWindow;
    public XUiC_WorkstationFuelGrid fuelWindow;

    /// <summary>Counts down the top recipe of the queue; a finished recipe leaves it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update(float _dt)
    {
        XUiC_RecipeStack stack = craftingQueue.GetRecipesToCraft().FirstOrDefault(s => s.IsCrafting);
        if (stack == null) return;
        stack.craftingTimeLeft -= _dt;
        if (stack.craftingTimeLeft <= 0f)
        {
            stack.amount = 0;
            stack.craftingTimeLeft = 0f;
        }
    }
}

public class XUiC_BackpackWindow : XUiController
{
    public XUiC_Backpack backpackGrid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Init()
    {
        base.Init();
        backpackGrid = GetChildByType<XUiC_Backpack>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnOpen() => base.OnOpen();

    public void UpdateLockedSlots(XUiC_ContainerStandardControls _controls) =>
        _controls.LockedSlots = backpackGrid.GetLockedSlots();
}

public class XUiC_LootWindow : XUiController
{
    public XUiC_LootContainer lootContainer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Init()
    {
        base.Init();
        lootContainer = GetChildByType<XUiC_LootContainer>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnOpen() => base.OnOpen();

    public void UpdateLockedSlots(XUiC_ContainerStandardControls _controls) => _controls.LockedSlots = lootContainer.GetLockedSlots();
}

public class XUiC_ItemInfoWindow : XUiController
{
    public ItemClass itemClass;
    public ItemStack itemStack;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool GetBindingValueInternal(ref string value, string bindingName)
    {
        switch (bindingName)
        {
            case "itemname":
                value = itemClass != null ? Localization.Get(itemClass.GetItemName()) : "";
                return true;
            case "itemdescription":
                value = itemClass != null ? Localization.Get(itemClass.DescriptionKey) : "";
                return true;
        }
        return false;
    }
}

public class XUiC_RecipeCraftCount : XUiController
{
    public int Count = 1;
}

public class XUiC_IngredientEntry : XUiController
{
    public ItemStack ingredient;
    public string material;
    public bool materialBased;
    public XUiC_RecipeCraftCount craftCountControl;
    public readonly CachedStringFormatter<int> needcountFormatter = new CachedStringFormatter<int>(i => i.ToString());
    public readonly CachedStringFormatter<int> havecountFormatter = new CachedStringFormatter<int>(i => i.ToString());
    public readonly CachedStringFormatterXuiRgbaColor itemicontintcolorFormatter = new CachedStringFormatterXuiRgbaColor();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool GetBindingValueInternal(ref string value, string bindingName)
    {
        if (bindingName != "haveneedcount") return false;
        value = ingredient == null ? "" : havecountFormatter.Format(xui.PlayerInventory.GetItemCount(ingredient.itemValue))
            + "/" + needcountFormatter.Format(ingredient.count * craftCountControl.Count);
        return true;
    }
}

public class XUiC_RecipeList : XUiController
{
    /// <summary>The recipes the given items cover, rebuilt by BuildRecipeInfosList.</summary>
    public readonly List<Recipe> craftableRecipes = new List<Recipe>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BuildRecipeInfosList(List<ItemStack> _items)
    {
        craftableRecipes.Clear();
        foreach (Recipe recipe in XUiM_Recipes.GetRecipes())
        {
            if (recipe.ingredients.All(need => _items.Where(s => !s.IsEmpty() && s.itemValue.type == need.itemValue.type).Sum(s => s.count) >= need.count))
                craftableRecipes.Add(recipe);
        }
    }
}

public static class XUiM_Recipes
{
    public static readonly List<Recipe> recipes = new List<Recipe>();

    public static IEnumerable<Recipe> GetRecipes() => recipes;
}

/// <summary>The player's inventory as the UI sees it: backpack and toolbelt.</summary>
public class XUiM_PlayerInventory
{
    public EntityPlayerLocal localPlayer;
    public Bag backpack;
    public Inventory toolbelt;

    public XUiM_PlayerInventory(EntityPlayerLocal _player)
    {
        localPlayer = _player;
        backpack = _player.bag;
        toolbelt = _player.inventory;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetItemCount(ItemValue _itemValue) => backpack.GetItemCount(_itemValue) + toolbelt.GetItemCount(_itemValue);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<ItemStack> GetAllItemStacks() =>
        backpack.GetSlots().Concat(toolbelt.GetSlots()).Where(s => !s.IsEmpty()).ToList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasItems(IList<ItemStack> _itemStacks, int _multiplier = 1) =>
        _itemStacks.All(s => backpack.GetItemCount(s.itemValue) + toolbelt.GetItemCount(s.itemValue) >= s.count * _multiplier);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveItems(IList<ItemStack> _itemStacks, int _multiplier = 1, IList<ItemStack> _removedItems = null)
    {
        foreach (ItemStack s in _itemStacks)
        {
            int need = s.count * _multiplier;
            need -= backpack.DecItem(s.itemValue, need, false, _removedItems);
            toolbelt.DecItem(s.itemValue, need, false, _removedItems);
        }
    }

    public bool AddItem(ItemStack _itemStack) => toolbelt.AddItem(_itemStack) || backpack.AddItem(_itemStack);

    /// <summary>Drops the stack at the player's feet: it leaves the inventory model.</summary>
    public void DropItem(ItemStack _itemStack) => _itemStack.count = 0;
}
