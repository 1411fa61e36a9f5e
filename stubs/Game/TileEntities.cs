// Stand-in for the game (its own assembly): tile entities (loot containers, workstations). Only the
// members the mod uses, doing the game's plain work on their own state.
using System;
using System.Linq;
using System.Runtime.CompilerServices;

/// <summary>
/// Tile entities keep their state in public fields. A loot container's slots start as clones of the
/// empty stack, and a slot update marks the container modified. A workstation tick turns the
/// world-time gap into seconds at 3.6 per tick and burns fuel for that time. If the workstation was
/// burning when the tick began, it then spends the time on its queue in order.
/// </summary>
public class TileEntity
{
    public Vector3i worldPos;
    public bool bUserAccessing;
    public bool bModified;
    /// <summary>World time of the last base tick.</summary>
    public ulong worldTimeTicked;

    public Vector3i ToWorldPos() => worldPos;

    public bool IsUserAccessing() => bUserAccessing;

    public void SetModified() => bModified = true;

    public bool TryGetSelfOrFeature<T>(out T _typedTe) where T : class
    {
        _typedTe = this as T;
        return _typedTe != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void UpdateTick(World world)
    {
        worldTimeTicked = world.worldTime;
    }
}

public interface ITileEntityLootable
{
    ItemStack[] items { get; set; }

    bool HasItem(ItemValue _itemValue);

    void UpdateSlot(int _idx, ItemStack _item);

    void SetModified();
}

public class TileEntityLootContainer : TileEntity, ITileEntityLootable
{
    public bool bTouched;
    public bool bWasTouched;
    public bool bPlayerStorage;
    public ulong worldTimeTouched;
    /// <summary>Set by the container's own tick.</summary>
    public int containerTicks;

    public ItemStack[] items { get; set; }

    public TileEntityLootContainer(int _size)
    {
        items = Enumerable.Range(0, _size).Select(_ => ItemStack.Empty.Clone()).ToArray();
    }

    public bool IsEmpty() => items.All(s => s.IsEmpty());

    public bool HasItem(ItemValue _itemValue) => items.Any(s => !s.IsEmpty() && s.itemValue.type == _itemValue.type);

    public void UpdateSlot(int _idx, ItemStack _item)
    {
        items[_idx] = _item;
        SetModified();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateTick(World world)
    {
        base.UpdateTick(world);
        containerTicks++;
    }
}

public class TileEntitySecureLootContainer : TileEntityLootContainer
{
    public TileEntitySecureLootContainer(int _size) : base(_size)
    {
    }
}

public class RecipeQueueItem
{
    public int Multiplier;
    public float OneItemCraftTime;
    public float CraftingTimeLeft;
    public bool IsCrafting;
}

/// <summary>
/// A workstation: while burning, each tick burns fuel for the time passed and crafts its queue.
/// World time runs 1000 ticks per game hour, so one tick is 3.6 game seconds.
/// </summary>
public class TileEntityWorkstation : TileEntity
{
    public RecipeQueueItem[] queue = new RecipeQueueItem[0];
    public ItemStack[] input = new ItemStack[0];
    public ItemStack[] tools = new ItemStack[0];
    public float[] currentMeltTimesLeft = new float[0];
    public bool[] isModuleUsed = new bool[5];
    public string[] MaterialNames = new string[0];
    public float fuelTimeLeft;
    public ulong lastTickTime;
    bool isBurning;

    public RecipeQueueItem[] Queue => queue;
    public ItemStack[] Input => input;
    public ItemStack[] Tools => tools;
    public int InputSlotCount => input.Length;

    public bool IsBurning
    {
        get => isBurning;
        set => isBurning = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleFuel(World _world, float _timePassed)
    {
        if (!isBurning) return;
        fuelTimeLeft -= _timePassed;
        if (fuelTimeLeft <= 0f)
        {
            fuelTimeLeft = 0f;
            isBurning = false;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateTick(World world)
    {
        base.UpdateTick(world);
        float timePassed = (world.worldTime - lastTickTime) * 3.6f;
        lastTickTime = world.worldTime;
        bool burning = isBurning;
        HandleFuel(world, timePassed);
        if (!burning) return;
        foreach (RecipeQueueItem item in queue)
        {
            if (item.Multiplier <= 0 || timePassed <= 0f) continue;
            item.IsCrafting = true;
            while (item.Multiplier > 0 && timePassed >= item.CraftingTimeLeft)
            {
                timePassed -= item.CraftingTimeLeft;
                item.Multiplier--;
                item.CraftingTimeLeft = item.Multiplier > 0 ? item.OneItemCraftTime : 0f;
            }
            if (item.Multiplier > 0)
            {
                item.CraftingTimeLeft -= timePassed;
                timePassed = 0f;
            }
            else
            {
                item.IsCrafting = false;
            }
        }
    }
}
