/*
 * Holds the groups used for category-based grouping, plus one designated default group. GetEvents
 * fills it with one group per Outlook category, swaps in each calendar's default through
 * SetDefaultGroup, then asks GetGroup for each appointment's group. Any category string without a
 * matching group name resolves to the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookGroups : List<Group>
    {
        private Group defaultGroup;
        public Group DefaultGroup
        {
            get { return defaultGroup; }
        }
        /// <summary>
        /// Removes the previous default before adding the new one, so successive calls keep only
        /// the latest default in the list alongside the category groups.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(this.defaultGroup))
            {
                Remove(this.defaultGroup);
            }

            this.defaultGroup = defaultGroup;
            Add(this.defaultGroup);
        }

        public OutlookGroups() : base()
        {
        }
        /// <summary>
        /// Turns an Outlook category color index in 0..25 into a packed color through ColorHelper;
        /// any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch (outlookColor)
            {
                case 0: return ColorHelper.RgbValuesToColor(255, 0, 0);
                case 1: return ColorHelper.RgbValuesToColor(249, 183, 74);
                case 2: return ColorHelper.RgbValuesToColor(76, 173, 97);
                case 3: return ColorHelper.RgbValuesToColor(115, 220, 214);
                case 4: return ColorHelper.RgbValuesToColor(112, 112, 214);
                case 5: return ColorHelper.RgbValuesToColor(141, 74, 194);
                case 6: return ColorHelper.RgbValuesToColor(203, 100, 204);
                case 7: return ColorHelper.RgbValuesToColor(235, 20, 84);
                case 8: return ColorHelper.RgbValuesToColor(250, 152, 43);
                case 9: return ColorHelper.RgbValuesToColor(255, 183, 0);
                case 10: return ColorHelper.RgbValuesToColor(35, 167, 139);
                case 11: return ColorHelper.RgbValuesToColor(35, 137, 212);
                case 12: return ColorHelper.RgbValuesToColor(111, 111, 111);
                case 13: return ColorHelper.RgbValuesToColor(40, 40, 40);
                case 14: return ColorHelper.RgbValuesToColor(41, 41, 41);
                case 15: return ColorHelper.RgbValuesToColor(42, 42, 42);
                case 16: return ColorHelper.RgbValuesToColor(167, 58, 174);
                case 17: return ColorHelper.RgbValuesToColor(0, 117, 194);
                case 18: return ColorHelper.RgbValuesToColor(191, 85, 10);
                case 19: return ColorHelper.RgbValuesToColor(3, 255, 0);
                case 20: return ColorHelper.RgbValuesToColor(242, 15, 200);
                case 21: return ColorHelper.RgbValuesToColor(5, 42, 129);
                case 22: return ColorHelper.RgbValuesToColor(30, 188, 239);
                case 23: return ColorHelper.RgbValuesToColor(241, 49, 237);
                case 24: return ColorHelper.RgbValuesToColor(255, 51, 37);
                case 25: return ColorHelper.RgbValuesToColor(255, 255, 0);
                default: throw new ArgumentOutOfRangeException("outlookColor");
            }
        }
        /// <summary>
        /// Throws when no default group has been set. Null or empty categories return the default
        /// group.
        /// </summary>
        public Group GetGroup(string categories)
        {
            if (DefaultGroup == null)
                throw new Exception("Missing default group");

            if (String.IsNullOrEmpty(categories))
            {
                return DefaultGroup;
            }

            // Only the first comma-separated category counts: "Red, Blue" becomes "Red".
            string cat = categories.Split(new char[] { ',' }, StringSplitOptions.None).First().Trim();
            // Matching is exact and case-sensitive. A name with no group, such as one added in
            // Outlook after the list was loaded, falls back to the default group.
            Group group = this.FirstOrDefault(g => g.DisplayName == cat);
            if (group == null)
            {
                group = DefaultGroup;
            }
            return group;
        }
    }
}
