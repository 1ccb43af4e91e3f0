// Stand-in for the phone: what the host (the example or a test) reads and sets on the device.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    public static class Device
    {
        /// <summary>Each message box shown, in order.</summary>
        public static List<string> Messages { get; } = new List<string>();

        /// <summary>The user's answers to the coming OK/Cancel message boxes; OK when none is queued.</summary>
        public static Queue<MessageBoxResult> Answers { get; } = new Queue<MessageBoxResult>();

        /// <summary>The task (email, store review, store details) that the app launched last.</summary>
        public static object LastTask { get; set; }

        /// <summary>The user turned this app's background agents off in the phone's settings.</summary>
        public static bool BackgroundAgentsDisabled { get; set; }

        /// <summary>The store's answer to IsTrial: trial (unpaid) unless a test itself sets it.</summary>
        public static bool StoreAnswersTrial { get; set; } = true;

        public static bool DarkTheme { get; set; } = true;

        public static ShellTileData PrimaryTile { get { return ShellTile.ActiveTiles.First().Data; } }

        /// <summary>The actions the app registered with the scheduler.</summary>
        public static IEnumerable<ScheduledAction> ScheduledActions { get { return ScheduledActionService.Actions; } }

        /// <summary>As the scheduler does: runs the agent with each scheduled task the app registered.</summary>
        public static bool RunScheduledAgent(Type agentType)
        {
            var tasks = ScheduledActions.OfType<ScheduledTask>().ToList();
            foreach (var task in tasks) ((ScheduledTaskAgent)Activator.CreateInstance(agentType)).Invoke(task);
            return tasks.Count > 0;
        }

        /// <summary>The app's process ends: what it kept only in memory is gone, the device and its storage stay.</summary>
        public static void EndApp()
        {
            Messages.Clear();
            System.Windows.Controls.Control.ClearFocus();
            Phone.Controls.PickerBoxDialog.Open = null;
            IsolatedStorageSettings.Forget();
        }

        /// <summary>A fresh device with an empty isolated store.</summary>
        public static void Reset()
        {
            EndApp();
            Answers.Clear();
            LastTask = null;
            BackgroundAgentsDisabled = false;
            StoreAnswersTrial = true;
            DarkTheme = true;
            ShellTile.Tiles.Clear();
            ShellTile.Tiles.Add(new ShellTile());
            ScheduledActionService.Actions.Clear();
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (string file in store.GetFileNames("*")) store.DeleteFile(file);
        }
    }
}
