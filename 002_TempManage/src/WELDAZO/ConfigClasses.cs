/*
 * Settings containers grouped under Config: one section each for slot locking, recipe options and
 * block upgrade/repair, plus a list of named stack entries. The classes only hold values and run
 * no logic.
 */
using System.Collections.Generic;

namespace WELDAZO
{
    public class AdvancedRecipes
    {
        public bool ReadFromContainers { get; set; }
        public bool BroadcastManage { get; set; }
        public bool EnforceBindToWorkstation { get; set; }

        public bool Debug { get; set; }
        public bool Invertdisable { get; set; }
        public bool BlockOnNearbyEnemies { get; set; }
        public bool LandClaimContainersOnly { get; set; }
        public bool LandClaimPlayerOnly { get; set; }
        /// <summary>
        /// Distance, DisableSender, BindToWorkstation and NottoWorkstation are strings, so whatever
        /// code reads them has to parse any meaning that is not plain text.
        /// </summary>
        public string Distance { get; set; }
        public string DisableSender { get; set; }
        public string BindToWorkstation { get; set; }
        public string NottoWorkstation { get; set; }

    }
    public class BlockUpgradeRepair
    {
        public bool ReadFromContainers { get; set; }
        public string Distance { get; set; }
        public bool BlockOnNearbyEnemies { get; set; }
        public string DistanceEnemy { get; set; }

    }
    public class Config
    {
        public LockesSlots lockesSlots { get; set; }
        public AdvancedRecipes advancedRecipes { get; set; }
        public BlockUpgradeRepair blockUpgradeRepair { get; set; }
        /// <summary>
        /// stacks defaults to null, not to an empty list, so readers must handle a Config in which
        /// no stacks were given.
        /// </summary>
        public List<Stacks> stacks { set; get; } = null;
    }
    public class LockesSlots
    {
        public bool Enabled { get; set; }
        public string LockButtons { get; set; }
        public string LockedSlotsIconColor { get; set; }
        public string LockedSlotsBorderColor { get; set; }
        public bool lockModeIconVisible { get; set; }
        public bool ShowBorderColor { get; set; }
        public bool ShowIconColor { get; set; }
    }
    public class Stacks
    {
        public string name { get; set; }
        public string ids { get; set; }
    }
}
