using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using SharedDataLink;

namespace FinHelpScheduledTaskAgent
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        private static volatile bool _classInitialized;

        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            // The flag is static, so the handler is hooked up once per process even when several
            // agent instances are built.
            if (!_classInitialized)
            {
                _classInitialized = true;
                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        /// <remarks>
        /// Agent that runs a scheduled task
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {
            // The task's LastScheduledTime is already this run, so the day of the agent's last
            // refresh is kept in the shared file.
            IsoStorageData isoFileData = MutexedIsoStorageFile.Read();
            DateTime agentLastRanOn = isoFileData.AgentLastRanOn;
            DateTime now = DateTime.Now;
            // Skips the refresh when the agent already refreshed the tile earlier today, so the
            // tile is rebuilt at most once per calendar day. The date part is compared, not the
            // elapsed time.
            if (agentLastRanOn.Date != now.Date)
            {
                // Takes the first active tile, which is the app's primary tile. First() throws
                // when the sequence is empty.
                ShellTile tileToUpdate = (ShellTile)(from i in ShellTile.ActiveTiles select i).First();
                int days = isoFileData.DaysTillShowAsDue;
                string LiveTileBackContent = string.Empty;
                int numItems = 0;
                if (isoFileData.NonPaidItemsDue != null)
                {
                    // Counts dates from today through today plus DaysTillShowAsDue, both ends
                    // included. With days = 3 on a Monday, items due Monday to Thursday count as
                    // due.
                    var numWithinAdvanceOption = (from i in isoFileData.NonPaidItemsDue where i >= DateTime.Today && i <= DateTime.Today.AddDays(days) select i).Count();
                    // Dates before today count as past due, so no item is counted both as due and
                    // as past due.
                    var numPastDue = (from i in isoFileData.NonPaidItemsDue where i < DateTime.Today select i).Count();
                    // The tile badge is the sum of both counts. It stays zero when no list is
                    // stored.
                    numItems = numWithinAdvanceOption + numPastDue;
                    LiveTileBackContent = numWithinAdvanceOption.ToString() + " Due\n\n" + numPastDue + " Past Due";
                }
                if (tileToUpdate != null)
                {
                    StandardTileData newTileData = new StandardTileData()
                    {
                        Title = "",
                        BackgroundImage = new Uri("/Images/LiveTile.png", UriKind.Relative),
                        Count = numItems,
                        BackTitle = "",
                        BackBackgroundImage = new Uri("/Images/LiveTileBack.png", UriKind.Relative),
                        BackContent = LiveTileBackContent
                    };
                    tileToUpdate.Update(newTileData);
                }
                isoFileData.AgentLastRanOn = now;
                MutexedIsoStorageFile.Write(isoFileData);
            }

            // Called on every path, including the skipped day, so the scheduler knows the run
            // finished.
            NotifyComplete();
        }
    }
}
