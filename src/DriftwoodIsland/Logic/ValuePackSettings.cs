/*
 * Saved state of one value pack, stored as three entries in Collection.GameData.Settings keyed by
 * the pack name. ReadSettings loads those entries and resets the session flags, and WriteSettings
 * writes them back. As a struct, each copy holds its own values, so changes made on a copy do not
 * reach the pack's settings field.
 */
using DriftwoodIsland.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public struct ValuePackSettings
    {
        public bool isNew;
        public bool isBought;
        public bool isDiscovered;
        public bool isReset;
        public bool isDiscount;
        public bool useDiscount;
        public DateTime start;
        public DateTime end;
        public TimeSpan duration;
        public string name;

        /// <summary>
        /// Always resets isNew, isDiscount and useDiscount to true. isNew turns false as soon as
        /// any of the three keys exists.
        /// </summary>
        public void ReadSettings(string name)
        {
            isNew = true;
            isDiscount = true;
            useDiscount = true;

            this.name = name;

            // For example, name "PackA" gives the keys "PackAIsBought", "PackAStartTime" and
            // "PackAIsReset".
            string boughtSettingKey = string.Format("{0}IsBought", name);
            string startTimeSettingKey = string.Format("{0}StartTime", name);
            string resetSettingKey = string.Format("{0}IsReset", name);

            // Read 'isBought' setting and convert in boolean
            int groupBought = 0;
            if (Collection.GameData.Settings.Ints.TryGetValue(boughtSettingKey, out groupBought))
            {
                // Only a stored 1 counts as bought; 0 or any other value reads as false.
                isBought = groupBought == 1;
                isNew = false;
            }
            else
            {
                isBought = false;
            }

            // Read 'startTime' setting and convert in date
            string groupTime = null;
            if (Collection.GameData.Settings.Strings.TryGetValue(startTimeSettingKey, out groupTime))
            {
                // The string is parsed with the current culture, and a string that culture cannot
                // read makes Convert.ToDateTime throw.
                start = Convert.ToDateTime(groupTime, CultureInfo.CurrentCulture);
                isNew = false;
            }
            else
            {
                // With no saved start, the window begins now, but that time is only stored once
                // WriteSettings runs.
                start = Hourglass.ProjectedNow;
            }

            // Read 'isReset' setting and convert in boolean
            int groupReset = 0;
            if (Collection.GameData.Settings.Ints.TryGetValue(resetSettingKey, out groupReset))
            {
                // Follows the same rule as isBought: only 1 means true.
                isReset = groupReset == 1;
                isNew = false;
            }
            else
            {
                isReset = false;
            }
        }

        /// <summary>
        /// Persists isBought and isReset as 1 or 0, and start as a current-culture string. The
        /// other fields are not stored.
        /// </summary>
        public void WriteSettings()
        {
            string boughtSettingKey = string.Format("{0}IsBought", name);
            string startTimeSettingKey = string.Format("{0}StartTime", name);
            string resetSettingKey = string.Format("{0}IsReset", name);

            // Write 'isBought' setting as a number
            int groupBought = isBought ? 1 : 0;
            // Updates an existing entry or adds it, so repeated calls keep one entry per key.
            if (Collection.GameData.Settings.Ints.ContainsKey(boughtSettingKey))
            {
                Collection.GameData.Settings.Ints[boughtSettingKey] = groupBought;
            }
            else
            {
                Collection.GameData.Settings.Ints.Add(boughtSettingKey, groupBought);
            }

            // Write 'isReset' setting as a number
            int groupReset = isReset ? 1 : 0;
            if (Collection.GameData.Settings.Ints.ContainsKey(resetSettingKey))
            {
                Collection.GameData.Settings.Ints[resetSettingKey] = groupReset;
            }
            else
            {
                Collection.GameData.Settings.Ints.Add(resetSettingKey, groupReset);
            }

            // Write 'startTime' setting as a string
            string groupTime = Convert.ToString(start, CultureInfo.CurrentCulture);
            // Written in the same culture format that ReadSettings parses back.
            if (Collection.GameData.Settings.Strings.ContainsKey(startTimeSettingKey))
            {
                Collection.GameData.Settings.Strings[startTimeSettingKey] = groupTime;
            }
            else
            {
                Collection.GameData.Settings.Strings.Add(startTimeSettingKey, groupTime);
            }
        }

        public override string ToString()
        {
            string str = string.Format("[ValuePackSettings]\n");
            str += string.Format("name : {0}\n", name);
            str += string.Format("isNew : {0}\n", isNew);
            str += string.Format("isBought : {0}\n", isBought);
            str += string.Format("isReset : {0}\n", isReset);
            // isDiscount is printed under the label isDisplayed.
            str += string.Format("isDisplayed: {0}\n", isDiscount);
            str += string.Format("useDiscount: {0}\n", useDiscount);
            str += string.Format("start : {0}\n", start);
            str += string.Format("end : {0}\n", end);
            str += string.Format("duration : {0}\n", duration);
            return str;
        }
    }
}
