using System;
using System.Collections.Generic;

namespace SharedDataLink
{
    /// <summary>
    /// What the app hands its background agent: the due dates of the unpaid monthly items and how many
    /// days ahead an item counts as due. The agent adds when it last refreshed the tile.
    /// </summary>
    public class IsoStorageData
    {
        public List<DateTime> NonPaidItemsDue { get; set; }
        public int DaysTillShowAsDue { get; set; }
        public DateTime AgentLastRanOn { get; set; }
    }
}
