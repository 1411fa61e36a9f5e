/*
 * Supplies a fixed list of 25 whole-hour UTC offsets, from +12 down to -12, each with a display
 * name. The list can be looked up either by name or by numeric offset. Each lookup rebuilds the
 * list and returns a position in it, so callers can use that index to select an entry in a list
 * built by GetTimeZoneList, which has the same order. -1 means no match.
 */
using System;
using System.Collections.Generic;

namespace TempManage.Model
{
    /// <summary>
    /// One entry of the offset list: a numeric hour offset and the text shown for it.
    /// </summary>
    public class TimeZone
    {
        /// <summary>
        /// Offset from UTC in hours. The list only holds whole numbers, even though the type allows
        /// fractions.
        /// </summary>
        public double TimeZoneID { get; set; }

        public string TimeZoneName { get; set; }

        /// <summary>
        /// Builds a new list on every call, ordered from +12 down to -12. Index 0 is +12, index 12
        /// is UTC and index 24 is -12, so an offset's index is 12 minus the offset. Callers may
        /// change the returned list without affecting later calls.
        /// </summary>
        public static List<TimeZone> GetTimeZoneList()
        {
            var timeZoneList = new List<TimeZone>
            {
                new TimeZone() {TimeZoneID = 12, TimeZoneName = "+12"},
                new TimeZone() {TimeZoneID = 11, TimeZoneName = "+11"},
                new TimeZone() {TimeZoneID = 10, TimeZoneName = "+10"},
                new TimeZone() {TimeZoneID = 9, TimeZoneName = "+9"},
                new TimeZone() {TimeZoneID = 8, TimeZoneName = "+8"},
                new TimeZone() {TimeZoneID = 7, TimeZoneName = "+7"},
                new TimeZone() {TimeZoneID = 6, TimeZoneName = "+6"},
                new TimeZone() {TimeZoneID = 5, TimeZoneName = "+5"},
                new TimeZone() {TimeZoneID = 4, TimeZoneName = "+4"},
                new TimeZone() {TimeZoneID = 3, TimeZoneName = "+3"},
                new TimeZone() {TimeZoneID = 2, TimeZoneName = "+2"},
                new TimeZone() {TimeZoneID = 1, TimeZoneName = "+1"},
                new TimeZone() {TimeZoneID = 0, TimeZoneName = "UTC"},
                new TimeZone() {TimeZoneID = -1, TimeZoneName = "-1"},
                new TimeZone() {TimeZoneID = -2, TimeZoneName = "-2"},
                new TimeZone() {TimeZoneID = -3, TimeZoneName = "-3"},
                new TimeZone() {TimeZoneID = -4, TimeZoneName = "-4"},
                new TimeZone() {TimeZoneID = -5, TimeZoneName = "-5"},
                new TimeZone() {TimeZoneID = -6, TimeZoneName = "-6"},
                new TimeZone() {TimeZoneID = -7, TimeZoneName = "-7"},
                new TimeZone() {TimeZoneID = -8, TimeZoneName = "-8"},
                new TimeZone() {TimeZoneID = -9, TimeZoneName = "-9"},
                new TimeZone() {TimeZoneID = -10, TimeZoneName = "-10"},
                new TimeZone() {TimeZoneID = -11, TimeZoneName = "-11"},
                new TimeZone() {TimeZoneID = -12, TimeZoneName = "-12"}
            };
            return timeZoneList;
        }

        /// <summary>
        /// Finds a name by exact, case-sensitive comparison. "UTC" gives 12 and "+8" gives 4, while
        /// "8", "utc" or "+0" give -1 because those strings never appear in the list.
        /// </summary>
        public static int GetIndex(string val)
        {
            var timeZoneList = GetTimeZoneList();
            for (int i = 0; i < timeZoneList.Count; i++)
            {
                if (timeZoneList[i].TimeZoneName == val)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds an offset by exact double equality. -5 gives 17 (12 - (-5)), while a fractional
        /// value such as 5.5 gives -1 because every listed offset is a whole number.
        /// </summary>
        public static int GetIndex(double val)
        {
            var timeZoneList = GetTimeZoneList();
            for (int i = 0; i < timeZoneList.Count; i++)
            {
                if (timeZoneList[i].TimeZoneID == val)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
