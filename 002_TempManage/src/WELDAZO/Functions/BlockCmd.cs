/*
 * Picks up a placed block for the local player after a timed hold. ExecuteTakeCmd makes the
 * up-front checks and hands a callback to ShowTakeTimer, which opens the game's timer window. When
 * the timer fires, the callback re-reads the block, checks it again, puts one item into the
 * inventory and turns the block to air.
 */
namespace WELDAZO.Functions
{
    public static class BlockCmd
    {
        /// <summary>
        /// Picks a block up into the player's inventory after a timed hold. Damage and non-empty
        /// storage are checked before the timer starts, and damage is checked again when it
        /// finishes.
        /// </summary>
        public static void ExecuteTakeCmd(int clusterIdx, Vector3i blockPos, BlockValue blockValue, EntityPlayerLocal player, float takeDelay = 2f, ItemValue itemValue = null)
        {
            if (blockValue.damage > 0)
            {
                GameManager.ShowTooltip(player, Localization.Get("ttRepairBeforePickup"), string.Empty, "ui_denied");
                return;
            }

            World world = GameManager.Instance.World;
            TileEntity te = world.GetTileEntity(clusterIdx, blockPos);

            // Loot containers, secure or not, must be empty, as their contents do not go with the
            // item.
            if (te is TileEntityLootContainer tileEntityLootContainer)
            {
                if (!tileEntityLootContainer.IsEmpty())
                {
                    GameManager.ShowTooltip(player, Localization.Get("ttPlayerStorageNotEmpty"), string.Empty, "ui_denied");
                    return;
                }
            }

            player.ShowTakeTimer(takeDelay, (eventData) =>
            {
                // The block is read again because it can be damaged, replaced or removed while the
                // timer runs; the checks below compare this fresh value with the one captured at
                // the start.
                BlockValue tempBlockValue = world.GetBlock(blockPos);

                if (tempBlockValue.damage > 0)
                {
                    GameManager.ShowTooltip(player, Localization.Get("ttRepairBeforePickup"), string.Empty, "ui_denied");
                    return;
                }

                // A different type means the block was swapped during the hold, so nothing is
                // taken.
                if (tempBlockValue.type != blockValue.type)
                {
                    GameManager.ShowTooltip(player, Localization.Get("ttRepairBeforePickup"), string.Empty, "ui_denied");
                    return;
                }

                if (te.IsUserAccessing())
                {
                    GameManager.ShowTooltip(player, Localization.Get("ttCantPickupInUse"), string.Empty, "ui_denied");
                    return;
                }

                LocalPlayerUI uiforPlayer = LocalPlayerUI.GetUIForPlayer(player);
                // An itemValue supplied by the caller overrides the item derived from the block,
                // so a block can be picked up as a different item.
                ItemStack itemStack = new ItemStack(itemValue ?? tempBlockValue.ToItemValue(), 1);
                // When the inventory cannot take the stack, it is dropped so it is not lost, and
                // the block is removed either way.
                if (!uiforPlayer.xui.PlayerInventory.AddItem(itemStack))
                {
                    uiforPlayer.xui.PlayerInventory.DropItem(itemStack);
                }

                world.SetBlockRPC(clusterIdx, blockPos, BlockValue.Air);
            });
        }

        private static void ShowTakeTimer(this EntityPlayerLocal playerLocal, float takeDelay, TimerEventHandler eventHandler)
        {
            playerLocal.PlayerUI.windowManager.Open("timer", true, false, true);
            XUiC_Timer childByType = playerLocal.PlayerUI.xui.GetChildByType<XUiC_Timer>();

            TimerEventData eventData = new TimerEventData();
            // A fresh TimerEventData on each call keeps each take's handler separate.
            eventData.Event += eventHandler;

            childByType.SetTimer(takeDelay, eventData);
        }
    }
}
