using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WELDAZO
{
    /// <summary>
    /// Finds the loot containers within a distance of the player and lists, takes and adds their item
    /// stacks, so crafting, repair and the drop box can use them.
    /// </summary>
    public static class RemoteCraftingUtils
    {
        /// <summary>
        /// Crafting searches as far as advancedRecipes.Distance, or 30 when none is configured.
        /// </summary>
        private static float RecipeDistance()
        {
            string distanceSetting = ConfigFunction.config.advancedRecipes.Distance;
            return string.IsNullOrEmpty(distanceSetting) ? 30f : StringParsers.ParseFloat(distanceSetting);
        }

        /// <summary>
        /// The loot containers within distance of the player, nearest first.
        /// </summary>
        public static IEnumerable<TileEntity> GetTileEntities(EntityAlive player, float distance)
        {
            return GameManager.Instance.World.tileEntities
                .Where(te => te.TryGetSelfOrFeature(out ITileEntityLootable _))
                .Select(te => new { te, d = Vector3.Distance(player.position, te.ToWorldPos().ToVector3()) })
                .Where(x => x.d <= distance)
                .OrderBy(x => x.d)
                .Select(x => x.te)
                .ToList();
        }

        private static IEnumerable<ITileEntityLootable> GetContainers(EntityAlive player, float distance)
        {
            foreach (TileEntity tileEntity in GetTileEntities(player, distance))
            {
                tileEntity.TryGetSelfOrFeature(out ITileEntityLootable container);
                yield return container;
            }
        }

        /// <summary>
        /// Every non-empty stack in the containers within the crafting distance.
        /// </summary>
        public static IEnumerable<ItemStack> SearchNearbyContainers(EntityAlive player)
        {
            return GetContainers(player, RecipeDistance()).SelectMany(c => c.items).Where(s => !s.IsEmpty()).ToList();
        }

        public static IEnumerable<ItemStack> SearchNearbyContainers(EntityAlive player, ItemValue itemValue)
        {
            return SearchNearbyContainers(player, itemValue, RecipeDistance());
        }

        /// <summary>
        /// The stacks of one item in the containers within distance.
        /// </summary>
        public static IEnumerable<ItemStack> SearchNearbyContainers(EntityAlive player, ItemValue itemValue, float distance)
        {
            return GetContainers(player, distance).SelectMany(c => c.items)
                .Where(s => !s.IsEmpty() && s.itemValue.type == itemValue.type).ToList();
        }

        /// <summary>
        /// Moves the stack into the containers within distance that already hold that item: onto
        /// their stacks up to a full stack, then into their empty slots. The stack's own container
        /// is passed over. What cannot be placed stays in the stack; true when all of it moved.
        /// </summary>
        public static bool AddToNearbyContainer(EntityAlive player, ItemStack itemStack, float distance)
        {
            int max = itemStack.itemValue.ItemClass.Stacknumber;
            foreach (ITileEntityLootable container in GetContainers(player, distance))
            {
                if (Array.IndexOf(container.items, itemStack) >= 0 || !container.HasItem(itemStack.itemValue)) continue;
                for (int i = 0; i < container.items.Length && itemStack.count > 0; i++)
                {
                    ItemStack slot = container.items[i];
                    if (slot.IsEmpty() || slot.itemValue.type != itemStack.itemValue.type || slot.count >= max) continue;
                    int moved = Math.Min(max - slot.count, itemStack.count);
                    slot.count += moved;
                    itemStack.count -= moved;
                    container.UpdateSlot(i, slot);
                }
                for (int i = 0; i < container.items.Length && itemStack.count > 0; i++)
                {
                    if (!container.items[i].IsEmpty()) continue;
                    container.UpdateSlot(i, itemStack.Clone());
                    itemStack.count = 0;
                }
                container.SetModified();
                if (itemStack.count == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// True when a living enemy is within distance of the player.
        /// </summary>
        public static bool IsEnemyNearby(EntityAlive player, float distance)
        {
            return GameManager.Instance.World.Entities.OfType<EntityEnemy>()
                .Any(e => !e.IsDead() && Vector3.Distance(e.position, player.position) <= distance);
        }

        /// <summary>
        /// Takes each ingredient times the multiplier from the bag, then the toolbelt, then the
        /// containers within the crafting distance, listing what was taken in removedItems.
        /// </summary>
        public static void ConsumeItem(IList<ItemStack> itemStacks, EntityPlayerLocal player, int multiplier, IList<ItemStack> removedItems, Bag bag, Inventory toolbelt)
        {
            foreach (ItemStack ingredient in itemStacks)
            {
                int needed = ingredient.count * multiplier;
                needed -= bag.DecItem(ingredient.itemValue, needed, false, removedItems);
                if (needed > 0)
                {
                    needed -= toolbelt.DecItem(ingredient.itemValue, needed, false, removedItems);
                }
                foreach (ITileEntityLootable container in GetContainers(player, RecipeDistance()))
                {
                    if (needed <= 0) break;
                    if (!container.HasItem(ingredient.itemValue)) continue;
                    for (int i = 0; i < container.items.Length && needed > 0; i++)
                    {
                        ItemStack slot = container.items[i];
                        if (slot.IsEmpty() || slot.itemValue.type != ingredient.itemValue.type) continue;
                        int taken = Math.Min(slot.count, needed);
                        slot.count -= taken;
                        needed -= taken;
                        removedItems.Add(new ItemStack(ingredient.itemValue.Clone(), taken));
                        container.UpdateSlot(i, slot.count > 0 ? slot : ItemStack.Empty.Clone());
                    }
                    container.SetModified();
                }
            }
        }
    }
}
