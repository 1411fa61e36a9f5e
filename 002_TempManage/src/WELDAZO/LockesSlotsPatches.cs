/*
 * Adds quick slot locking to the backpack, vehicle storage and loot windows through Harmony
 * postfixes. Each window's Init postfix saves the window and its standard controls in static
 * fields. It also hooks every slot's press, so that holding all quick-lock hotkeys toggles that
 * slot's lock and refreshes the window's locked slots. Each OnOpen postfix, when Enabled,
 * recolours the lock icons and shows or hides the lock-mode button through UpdateUI, UpdateUIV or
 * UpdateUIL, which depend on the fields saved at Init. A separate postfix paints the selection
 * border of locked slots when ShowBorderColor is set.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace WELDAZO
{
    public class LockesSlotsPatches
    {
        /// <summary>
        /// The defaults are opaque red for lock icons and opaque green for locked-slot borders; all
        /// three windows share them.
        /// </summary>
        public static Color32 lockIconColor = new Color32(255, 0, 0, 255);
        public static Color32 lockBorderColor = new Color32(0, 255, 0, 255);
        public static bool lockModeIconVisible = false;

        public static bool ShowBorderColor = false;
        public static bool ShowIconColor = false;
        public static bool Enabled = false;

        /// <summary>
        /// The Init postfixes set these and overwrite them whenever a window is initialised again,
        /// so they refer to the most recently initialised instance.
        /// </summary>
        public static XUiC_BackpackWindow backpackWindow;
        public static XUiC_VehicleContainer VehicleContainer;
        public static XUiC_LootWindow LootWindow;

        public static XUiC_Backpack playerBackpack;
        /// <summary>
        /// This is read on every slot press, so it must be set before the first press. An empty
        /// array means no key is needed, and then every press toggles the lock.
        /// </summary>
        public static KeyCode[] quickLockHotkeys;

        public static XUiC_ContainerStandardControls playerControls;
        public static XUiC_ContainerStandardControls vehicleControls;
        public static XUiC_ContainerStandardControls lootControls;

        [HarmonyPatch(typeof(XUiC_BackpackWindow), "Init")]
        private class LS_01
        {
            public static void Postfix(XUiC_BackpackWindow __instance)
            {
                backpackWindow = __instance;
                playerControls = __instance.GetChildByType<XUiC_ContainerStandardControls>();
                playerBackpack = __instance.backpackGrid;
                XUiController[] controllers = playerBackpack.GetItemStackControllers();
                foreach (XUiController controller in controllers)
                {
                    // The handler closes over this backpack window and uses the static
                    // playerControls as it is at press time for the refresh.
                    controller.OnPress += delegate (XUiController _sender, int _mouseButton)
                    {
                        // Returns on the first hotkey that is not down, so all listed keys must be
                        // held together; with two keys, holding only one leaves the slot
                        // unchanged. Otherwise the slot's UserLockedSlot flag flips and the
                        // window's locked slots are refreshed.
                        for (int i = 0; i < quickLockHotkeys.Length; i++)
                        {
                            if (!UICamera.GetKey(quickLockHotkeys[i])) return;
                        }
                        (_sender as XUiC_ItemStack).UserLockedSlot = !(_sender as XUiC_ItemStack).UserLockedSlot;
                        XUiC_ItemStack xUiC_ItemStack = _sender as XUiC_ItemStack;
                        __instance.UpdateLockedSlots(playerControls);
                        xUiC_ItemStack.xui.PlayMenuClickSound();
                    };
                }
            }
        }

        [HarmonyPatch(typeof(XUiC_BackpackWindow), "OnOpen")]
        private class LS_03
        {
            public static void Postfix(XUiC_BackpackWindow __instance)
            {
                // When disabled, the window keeps its stock icon colours and button visibility.
                if (Enabled == false) return;
                UpdateUI();

            }
        }

        [HarmonyPatch(typeof(XUiC_VehicleContainer), "Init")]
        private class LS_04
        {
            public static void Postfix(XUiC_VehicleContainer __instance)
            {
                vehicleControls = __instance.GetChildByType<XUiC_ContainerStandardControls>();
                XUiController[] controllers = __instance.GetItemStackControllers();
                XUiController[] array = controllers;
                VehicleContainer = __instance;
                for (int i = 0; i < array.Length; i++)
                {
                    // Same toggle as the backpack handler, refreshing the vehicle container with
                    // vehicleControls.
                    array[i].OnPress += delegate (XUiController _sender, int _mouseButton)
                    {
                        for (int j = 0; j < quickLockHotkeys.Length; j++)
                        {
                            if (!UICamera.GetKey(quickLockHotkeys[j]))
                            {
                                return;
                            }
                        }
                        (_sender as XUiC_ItemStack).UserLockedSlot = !(_sender as XUiC_ItemStack).UserLockedSlot;
                        XUiC_ItemStack xUiC_ItemStack = _sender as XUiC_ItemStack;
                        __instance.UpdateLockedSlots(vehicleControls);
                        xUiC_ItemStack.xui.PlayMenuClickSound();
                    };
                }
            }
        }

        [HarmonyPatch(typeof(XUiC_VehicleContainer), "OnOpen")]
        private class LS_06
        {
            public static void Postfix(XUiC_VehicleContainer __instance)
            {
                if (Enabled == false) return;
                UpdateUIV();

            }
        }

        [HarmonyPatch(typeof(XUiC_LootWindow))]
        [HarmonyPatch("Init")]
        private class LS_07
        {
            public static void Postfix(XUiC_LootWindow __instance)
            {
                lootControls = __instance.GetChildByType<XUiC_ContainerStandardControls>();
                XUiController[] controllers = __instance.lootContainer.GetItemStackControllers();
                XUiController[] array = controllers;
                LootWindow = __instance;
                for (int i = 0; i < array.Length; i++)
                {
                    // Same toggle, hooked on the loot container's slots and refreshing with
                    // lootControls.
                    array[i].OnPress += delegate (XUiController _sender, int _mouseButton)
                    {
                        for (int j = 0; j < quickLockHotkeys.Length; j++)
                        {
                            if (!UICamera.GetKey(quickLockHotkeys[j])) return;
                        }
                        (_sender as XUiC_ItemStack).UserLockedSlot = !(_sender as XUiC_ItemStack).UserLockedSlot;
                        XUiC_ItemStack xUiC_ItemStack = _sender as XUiC_ItemStack;
                        __instance.UpdateLockedSlots(lootControls);
                        xUiC_ItemStack.xui.PlayMenuClickSound();
                    };
                }
            }
        }

        [HarmonyPatch(typeof(XUiC_LootWindow))]
        [HarmonyPatch("OnOpen")]
        private class LS_09
        {
            public static void Postfix(XUiC_LootWindow __instance)
            {
                if (Enabled == false) return;
                UpdateUIL();

            }
        }

        [HarmonyPatch(typeof(XUiC_ItemStack), "updateBorderColor")]
        private class UBC
        {
            [HarmonyPostfix]
            public static void Postfix(XUiC_ItemStack __instance)
            {
                // Runs after the original colour logic, so it can override the border colour that
                // logic chose.
                if (ShowBorderColor == false) return;
                try
                {
                    // A colour with zero alpha leaves the border the original method set, so a
                    // transparent border setting turns this override off.
                    if (__instance.UserLockedSlot && lockBorderColor.a > 0)
                    {
                        __instance.selectionBorderColor = lockBorderColor;
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged here and does not leave this method.
                    printExceptionInfo(e);
                }

            }
        }

        /// <summary>
        /// Logs the message and the stack trace as two separate warnings with the same prefix.
        /// </summary>
        public static void printExceptionInfo(Exception e)
        {
            Log.Warning("[ARMod] " + e.Message);
            Log.Warning("[ARMod] " + e.StackTrace);
        }

        public static void UpdateUI()
        {
            try
            {
                // Returns quietly until the backpack window has been initialised; UpdateUIV and
                // UpdateUIL use the same check.
                if (playerBackpack == null) return;
                if (!ShowIconColor)
                {
                    // This writes the shared field, not a local, so later update calls also use
                    // grey unless the field is set again.
                    lockIconColor = new Color32(128, 128, 128, 255);
                }
                XUiController[] itemStackControllers = playerBackpack.GetItemStackControllers();
                // Each slot is expected to have an iconSlotLock child with a sprite view; a slot
                // without one throws, the catch below logs it, and the remaining slots stay
                // uncoloured.
                foreach (XUiController child in itemStackControllers)
                {
                    (child.GetChildById("iconSlotLock").ViewComponent as XUiV_Sprite).Color = lockIconColor;
                }
                // The lock-mode toggle button follows lockModeIconVisible, whatever the colour
                // settings are.
                playerControls.GetChildById("btnToggleLockMode").ViewComponent.IsVisible = lockModeIconVisible;
            }
            catch (Exception e)
            {
                printExceptionInfo(e);
            }
        }

        public static void UpdateUIV()
        {
            try
            {
                if (playerBackpack == null) return;
                if (!ShowIconColor)
                {
                    lockIconColor = new Color32(128, 128, 128, 255);
                }
                // Same recolouring as UpdateUI, applied to the saved vehicle container and its
                // controls.
                XUiController[] itemStackControllers = VehicleContainer.GetItemStackControllers();
                foreach (XUiController child in itemStackControllers)
                {
                    (child.GetChildById("iconSlotLock").ViewComponent as XUiV_Sprite).Color = lockIconColor;
                }
                vehicleControls.GetChildById("btnToggleLockMode").ViewComponent.IsVisible = lockModeIconVisible;
            }
            catch (Exception e)
            {
                printExceptionInfo(e);
            }
        }

        public static void UpdateUIL()
        {
            try
            {
                if (playerBackpack == null) return;
                if (!ShowIconColor)
                {
                    lockIconColor = new Color32(128, 128, 128, 255);
                }
                // Same recolouring, applied to the saved loot window's container and lootControls.
                XUiController[] itemStackControllers = LootWindow.lootContainer.GetItemStackControllers();
                foreach (XUiController child in itemStackControllers)
                {
                    (child.GetChildById("iconSlotLock").ViewComponent as XUiV_Sprite).Color = lockIconColor;
                }
                lootControls.GetChildById("btnToggleLockMode").ViewComponent.IsVisible = lockModeIconVisible;
            }
            catch (Exception e)
            {
                printExceptionInfo(e);
            }
        }
    }
}
