// Does the phone's part: starts the app as the manifest says, then runs its background agent as the
// scheduler does, printing the messages shown and the live tile.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using PhoneStandIn;

// A fixed culture makes the decimal and date text printed below the same on any machine.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
string startPage = manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
var agent = manifest.Descendants("BackgroundServiceAgent").First();

var app = new FinanceHelper.App();
// Launching is raised before the first navigation, in the order the phone uses when it starts an
// app.
PhoneApplicationService.Current.RaiseLaunching();
app.RootFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
Console.WriteLine("Started " + app.RootFrame.Content.GetType().Name + (app.IsTrial ? " (trial: ads shown)" : ""));
foreach (string message in Device.Messages) Console.WriteLine("Message: " + message);
PrintTile("Tile");
foreach (var action in Device.ScheduledActions) Console.WriteLine("Background task registered: " + action.Name);

// The agent's type name is qualified with its Source assembly, and passing true makes a missing
// type throw instead of returning null.
var agentType = Type.GetType(agent.Attribute("Type").Value + ", " + agent.Attribute("Source").Value, true);
if (Device.RunScheduledAgent(agentType)) PrintTile("Tile after " + agentType.Name);
else Console.WriteLine("No background task registered; the agent did not run.");

static void PrintTile(string heading)
{
    var tile = (StandardTileData)Device.PrimaryTile;
    // A missing back text prints as empty, and each blank line in it becomes " / " so that the
    // tile fits on one output line.
    Console.WriteLine(heading + ": count " + tile.Count + ", back \"" + (tile.BackContent ?? "").Replace("\n\n", " / ") + "\"");
}
