// Stand-in for the game (its own assembly): the world, blocks, entities, items and inventories the
// mod uses. Only the members the mod uses, doing the game's plain work on their own state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// World keeps entities and tile entities in lists and placed blocks in a dictionary, finds tile
/// entities by position and returns Air for unset blocks. Items are type ids, and their item
/// classes are found by index in a static list. The bag and toolbelt share slot code that counts,
/// takes and adds stacks in place. The repair action takes its resources from the toolbelt, else
/// the bag, and only from one that holds the full count.
/// </summary>
public struct Vector3i
{
    public int x, y, z;

    public Vector3i(int _x, int _y, int _z)
    {
        x = _x; y = _y; z = _z;
    }

    public Vector3 ToVector3() => new Vector3(x, y, z);
}

public abstract class WorldBase
{
    public abstract TileEntity GetTileEntity(int _clrIdx, Vector3i _pos);
}

public class World : WorldBase
{
    public ulong worldTime;
    public readonly List<EntityAlive> Entities = new List<EntityAlive>();
    public readonly List<TileEntity> tileEntities = new List<TileEntity>();
    readonly Dictionary<Vector3i, BlockValue> blocks = new Dictionary<Vector3i, BlockValue>();

    public override TileEntity GetTileEntity(int _clrIdx, Vector3i _pos) =>
        tileEntities.FirstOrDefault(te => te.ToWorldPos().Equals(_pos));

    public BlockValue GetBlock(Vector3i _pos) => blocks.TryGetValue(_pos, out BlockValue bv) ? bv : BlockValue.Air;

    public void SetBlockRPC(int _clrIdx, Vector3i _pos, BlockValue _blockValue) => blocks[_pos] = _blockValue;

    public EntityPlayerLocal GetPrimaryPlayer() => Entities.OfType<EntityPlayerLocal>().FirstOrDefault();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnloadWorld(bool _bUnloadRespawnableEntities)
    {
        Entities.Clear();
        tileEntities.Clear();
        blocks.Clear();
    }
}

public class DictionarySave<TKey, TValue>
{
    readonly Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();

    public bool ContainsKey(TKey _key) => dict.ContainsKey(_key);

    // A missing key reads as the default value.
    public TValue this[TKey _key]
    {
        get => dict.TryGetValue(_key, out TValue v) ? v : default(TValue);
        set => dict[_key] = value;
    }
}

public class DynamicProperties
{
    public readonly DictionarySave<string, string> Values = new DictionarySave<string, string>();
}

public class Block
{
    public static Block[] list = new Block[0];
    public static string PropUpgradeBlockClassItem = "UpgradeBlock.Item";
    public static string PropUpgradeBlockClassItemCount = "UpgradeBlock.ItemCount";

    public DynamicProperties Properties = new DynamicProperties();
    public string DescriptionKey;
}

public struct BlockValue
{
    public static readonly BlockValue Air = default(BlockValue);

    public int type;
    public int damage;

    public Block Block => Block.list[type];

    public ItemValue ToItemValue() => new ItemValue(type);
}

public class BlockLoot : Block
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual string GetActivationText(WorldBase _world, BlockValue _blockValue, int _clrIdx, Vector3i _blockPos, EntityAlive _entityFocusing)
    {
        var container = _world.GetTileEntity(_clrIdx, _blockPos) as TileEntityLootContainer;
        return Localization.Get(container != null && container.bTouched ? "lootTooltipTouched" : "lootTooltipNew");
    }
}

public class EntityAlive
{
    public Vector3 position;
    public float Health = 100f;
    public Bag bag = new Bag(0);
    public Inventory inventory = new Inventory(0);
    /// <summary>The pickup notifications shown, with negative counts for items used.</summary>
    public readonly List<ItemStack> harvestingItems = new List<ItemStack>();

    public bool IsDead() => Health <= 0f;

    public void AddUIHarvestingItem(ItemStack _itemStack, bool _bAddOnlyIfNotExisting = false) =>
        harvestingItems.Add(_itemStack.Clone());
}

public class EntityEnemy : EntityAlive
{
}

public class EntityPlayerLocal : EntityAlive
{
    public LocalPlayerUI PlayerUI;
    public readonly List<string> tooltips = new List<string>();
}

public class ItemValue
{
    public int type;

    public ItemValue()
    {
    }

    public ItemValue(int _type)
    {
        type = _type;
    }

    public ItemClass ItemClass => ItemClass.GetForId(type);

    public int GetItemOrBlockId() => type;

    public ItemValue Clone() => new ItemValue(type);

    /// <summary>Applies this item's effect modifiers; the stand-in's items carry none.</summary>
    public void ModifyValue(EntityAlive _entity, ItemValue _originalItemValue, PassiveEffects _passiveEffect, ref float _originalValue, ref float _perc_value, FastTags<TagGroup.Global> _tags, bool _useMods = true, bool _useDurability = false)
    {
    }
}

public class ItemStack
{
    public static readonly ItemStack Empty = new ItemStack(new ItemValue(), 0);

    public ItemValue itemValue;
    public int count;

    public ItemStack(ItemValue _itemValue, int _count)
    {
        itemValue = _itemValue;
        count = _count;
    }

    public ItemStack Clone() => new ItemStack(itemValue.Clone(), count);

    public bool IsEmpty() => count < 1 || itemValue.type == 0;
}

public class MaterialBlock
{
    public string ForgeCategory;
}

/// <summary>Item classes by id; block items take the ids below Block.list.Length.</summary>
public class ItemClass
{
    public static ItemClass[] list = new ItemClass[0];

    public int Id;
    public string Name;
    public string DescriptionKey;
    public string Unlocks = "";
    public int Stacknumber = 100;
    public int Weight = 1;
    public float MeltTimePerUnit;
    public MaterialBlock MadeOfMaterial = new MaterialBlock();
    public DataItem<string>[] RepairTools;

    public static ItemClass GetForId(int _id) => _id >= 0 && _id < list.Length ? list[_id] : null;

    public static ItemClass GetItemClass(string _name) => list.FirstOrDefault(ic => ic != null && ic.Name == _name);

    public static ItemValue GetItem(string _name) => new ItemValue(GetItemClass(_name)?.Id ?? 0);

    public bool IsBlock() => Id < Block.list.Length;

    public string GetItemName() => Name;

    public int GetWeight() => Weight;
}

public class Recipe
{
    public int itemValueType;
    public string craftingArea;
    public bool wildcardForgeCategory;
    public List<ItemStack> ingredients = new List<ItemStack>();
}

public class ItemInventoryData
{
    public EntityAlive holdingEntity;
}

/// <summary>The repair/upgrade action: its resources come from the holder's toolbelt, else bag.</summary>
public class ItemActionRepair
{
    public string GetUpgradeItemName(Block _block) => _block.Properties.Values[Block.PropUpgradeBlockClassItem];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanRemoveRequiredResource(ItemInventoryData data, BlockValue blockValue)
    {
        Block block = blockValue.Block;
        ItemValue itemValue = ItemClass.GetItem(GetUpgradeItemName(block));
        if (!int.TryParse(block.Properties.Values[Block.PropUpgradeBlockClassItemCount], out int count)) return false;
        return data.holdingEntity.inventory.GetItemCount(itemValue) >= count || data.holdingEntity.bag.GetItemCount(itemValue) >= count;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveRequiredResource(ItemInventoryData data, BlockValue blockValue)
    {
        Block block = blockValue.Block;
        ItemValue itemValue = ItemClass.GetItem(GetUpgradeItemName(block));
        if (!int.TryParse(block.Properties.Values[Block.PropUpgradeBlockClassItemCount], out int count)) return false;
        if (data.holdingEntity.inventory.GetItemCount(itemValue) >= count)
            return data.holdingEntity.inventory.DecItem(itemValue, count, false, null) == count;
        if (data.holdingEntity.bag.GetItemCount(itemValue) >= count)
            return data.holdingEntity.bag.DecItem(itemValue, count, false, null) == count;
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool canRemoveRequiredItem(ItemInventoryData _data, ItemStack _itemStack) =>
        _data.holdingEntity.inventory.GetItemCount(_itemStack.itemValue) >= _itemStack.count
        || _data.holdingEntity.bag.GetItemCount(_itemStack.itemValue) >= _itemStack.count;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool removeRequiredItem(ItemInventoryData _data, ItemStack _itemStack)
    {
        if (_data.holdingEntity.inventory.GetItemCount(_itemStack.itemValue) >= _itemStack.count)
            return _data.holdingEntity.inventory.DecItem(_itemStack.itemValue, _itemStack.count, false, null) == _itemStack.count;
        if (_data.holdingEntity.bag.GetItemCount(_itemStack.itemValue) >= _itemStack.count)
            return _data.holdingEntity.bag.DecItem(_itemStack.itemValue, _itemStack.count, false, null) == _itemStack.count;
        return false;
    }
}

/// <summary>Slot storage shared by the bag and the toolbelt.</summary>
public abstract class ItemSlots
{
    protected ItemStack[] slots;

    protected ItemSlots(int _size)
    {
        slots = new ItemStack[_size];
        for (int i = 0; i < _size; i++) slots[i] = ItemStack.Empty.Clone();
    }

    public ItemStack[] GetSlots() => slots;

    public int GetItemCount(ItemValue _itemValue) =>
        slots.Where(s => !s.IsEmpty() && s.itemValue.type == _itemValue.type).Sum(s => s.count);

    /// <summary>Takes up to _count of the item, slot by slot; returns how many were taken.</summary>
    public int DecItem(ItemValue _itemValue, int _count, bool _ignoreModdedItems = false, IList<ItemStack> _removedItems = null)
    {
        int taken = 0;
        for (int i = 0; i < slots.Length && taken < _count; i++)
        {
            if (slots[i].IsEmpty() || slots[i].itemValue.type != _itemValue.type) continue;
            int n = Math.Min(slots[i].count, _count - taken);
            slots[i].count -= n;
            taken += n;
            _removedItems?.Add(new ItemStack(_itemValue.Clone(), n));
            if (slots[i].count == 0) slots[i] = ItemStack.Empty.Clone();
        }
        return taken;
    }

    /// <summary>Stacks onto the same item first, then fills empty slots.</summary>
    public bool AddItem(ItemStack _itemStack)
    {
        int max = _itemStack.itemValue.ItemClass?.Stacknumber ?? int.MaxValue;
        foreach (ItemStack s in slots)
        {
            if (s.IsEmpty() || s.itemValue.type != _itemStack.itemValue.type) continue;
            int n = Math.Min(max - s.count, _itemStack.count);
            if (n <= 0) continue;
            s.count += n;
            _itemStack.count -= n;
            if (_itemStack.count == 0) return true;
        }
        for (int i = 0; i < slots.Length; i++)
        {
            if (!slots[i].IsEmpty()) continue;
            slots[i] = _itemStack.Clone();
            _itemStack.count = 0;
            return true;
        }
        return false;
    }
}

public class Bag : ItemSlots
{
    public Bag(int _size) : base(_size)
    {
    }
}

public class Inventory : ItemSlots
{
    public Inventory(int _size) : base(_size)
    {
    }
}
