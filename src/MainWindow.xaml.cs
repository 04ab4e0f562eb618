/*
 * Sets up the main window of an inventory tracker for a game profile. At startup the saved profile
 * path is read from InventoryTracker.ini, along with an optional list of hideout areas to ignore
 * and an optional DEBUG filter. If no path is saved, the user is asked to pick one, and the game
 * directory is worked out from it. Item names, quest items, quests and hideout areas are then
 * loaded from the game's server JSON files before GetItems builds the lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Inventory_Tracker
{
	public partial class MainWindow : Window
	{
		private string targetName;
		private string traderName;
		private string debugFilter ="";
		private string questFilter ="";
		/// <summary>
		/// Holds a single empty entry until the ini file supplies an ignore list.
		/// </summary>
		private string[] ignoreHideoutAreas = { "" };
		private bool showAll = true;

		/// <summary>
		/// Declared dynamic so the quest JSON can be read with member syntax.
		/// </summary>
		private dynamic questJSData;
		private JObject profileJSData;
		private JArray hideoutJSData;

		public MainWindow()
		{
			this.InitializeComponent();
			
			// Gathers the five list controls in order so they can be handled as one collection.
			listboxes = new List<ListBox>{ list1, list2, list3, list4, list5 };
		}

		private void init(object sender, RoutedEventArgs e)
		{
			Trace.WriteLine("stuff (loose) @ (111, 2, 222)".Substring("stuff (loose) @ (111, 2, 222)".IndexOf("@") + 2));
			Width = 345;
			btnSetup.Content = "⚙";
			btnSetup.ToolTip = "Select profile";
			btnRefresh.Content = "↻";
			btnRefresh.ToolTip = "Reload\n(Be aware that the profile is only updated once per minute.)";
			btnShowWhat.ToolTip = "Toggle showing only items whose requirements haven't been reached yet";
			btnUpdIni.Content = "✎";
			btnUpdIni.ToolTip = "Update WishlistExtras in trainer.ini";
			optQuestsCurr.ToolTip = "Use only quests that are currently active";
			optQuestsAll.ToolTip = "Use current and all future quests";
			chkCollector.ToolTip = "Also search for 'Collector' quest items";
			optHideoutCurr.ToolTip = "Use only unlocked hideout areas";
			optHideoutNext.ToolTip = "Use hideout areas that unlocked, or require one additional level of trader loyalty or Hideout area upgrades";
			optHideoutAll.ToolTip = "Use all Hideout areas";
			debugFilter = "";
			questFilter = "";

			// Load settings
			if(File.Exists("InventoryTracker.ini")) {
				// The file holds either just the profile path, or the path on the first line and
				// "ignore:" entries on the next.
				string txt = File.ReadAllText("InventoryTracker.ini");
				int eol = txt.IndexOf("\n");
				// Without an "ignore:" marker the whole trimmed text is taken as the path.
				if(txt.IndexOf("ignore:") == -1) {
					ProfilePath = txt.Trim();
				} else {
					// "c:\vm\profiles\xxx.json :\nignore: LL2,LL3"
					ProfilePath = txt.Substring(0, eol - 1);
					// Skips the newline and the 7-character "ignore:" prefix, leaving " LL2,LL3";
					// spaces and line ends around the entries are trimmed.
					string s = txt.Substring(eol + 8);
					ignoreHideoutAreas = s.Split(",", StringSplitOptions.TrimEntries);
				}
				// A path such as "DEBUG:abc|C:\p.json" gives debugFilter "abc" and path
				// "C:\p.json"; Substring(6) skips "DEBUG" and one separator character.
				if(ProfilePath.StartsWith("DEBUG")) {
					ProfilePath = ProfilePath.Substring(6);
					int i = ProfilePath.IndexOf("|");
					debugFilter = ProfilePath.Substring(0, i);
					ProfilePath = ProfilePath.Substring (i + 1);
				}
				// If the saved profile no longer exists, the path is cleared and the ini deleted,
				// so the next start asks for a profile again.
				if(!File.Exists(ProfilePath)) {
					MessageBox.Show("Profile Path was not found: " + ProfilePath);
					ProfilePath = "";
					File.Delete("InventoryTracker.ini");
					Close();
					return;
				}
			}

			// Shows the instructions and calls Setup again for as long as ProfilePath is still
			// empty.
			while(ProfilePath == "") {
				MessageBox.Show("For the first run you will have to select the user profile to use." +
				"\nThe file that contains the profile looks something like this: '66038d713c01f1d8b3f1a953.json', and it is located in [gamedir]\\user\\profiles\\" +
				"\nIf there are multiple files, and you're not sure which one to use, take the newest one." +
				"\n[gamedir] is the directory that contains 'EscapeFromTarkov.exe'." +
				"\nFor subsequent starts the program will remember the location, and you can also chose a different profile from within the tracker (by clicing the gear button).", "Inventory Tracker");
				Setup(null, null);
			}
			// A ProfilePath of "xxx" stops startup here, before any game data is read.
			if(ProfilePath == "xxx") {
				return;
			}

			String gamedir = ProfilePath.Substring(0, ProfilePath.LastIndexOf("\\") - 1) + "\\..\\..\\";

			// Hide the trainer button if the trainer is not installed
			if(!File.Exists(gamedir + "\\EscapeFromTarkov_Data\\Managed\\NLog.EFT.Trainer.dll"))
				btnUpdIni.Visibility = Visibility.Hidden;

			if(!File.Exists(gamedir + "EscapeFromTarkov.exe")) {
				MessageBox.Show("Game files not found.\n\nThe user profile should reside in [gamedir]\\user\\profiles\\\n[gamedir] is the directory that contains 'EscapeFromTarkov.exe'.", "Inventory Tracker");
				// Forgets the profile, starts a new instance that asks for one, and shuts this one down.
				File.Delete("InventoryTracker.ini");
				Process.Start(Environment.ProcessPath);
				Application.Current.Shutdown();
				return;
			}

			// *** Create Translation table ("productionTime":"Craft Time")
			var rawdata = (JObject)JsonConvert.DeserializeObject(File.ReadAllText(gamedir + "Aki_Data\\Server\\database\\locales\\global\\en.json"));
			// " ShortName" keys never match " Name", because the space comes before "Short", so
			// each key fills only one table.
			foreach(JProperty pair in (IEnumerable) rawdata) {
				string s = pair.Name;
				if(s.StartsWith("+")) s = s.Substring(1); // "+55d7217a4bdc2d86028b456d"
				if(s.IndexOf(" Name") != -1) // only handle *.Name entries ("55d7217a4bdc2d86028b456d Name": "Bullion")
					longnames.Add(s.Replace(" Name", ""), pair.Value.ToString());
				if(s.IndexOf(" ShortName") != -1) // use ShortName here ("55d7217a4bdc2d86028b456d ShortName": "GP coin")
					names.Add(s.Replace(" ShortName", ""), pair.Value.ToString());
			}

			rawdata = (JObject) JsonConvert.DeserializeObject(File.ReadAllText(gamedir + "Aki_Data\\Server\\database\\templates\\items.json"));
			foreach(JProperty itemProp in (IEnumerable) rawdata) {
				dynamic itemData = rawdata[itemProp.Name];
				// Not every item has a QuestItem property; on a JObject a missing member reads as
				// null, so it is checked before the cast.
				if(itemData._props.QuestItem != null) {
					if((bool) itemData._props.QuestItem && !specialQuestItem.Contains(itemProp.Name)) {
						specialQuestItem.Add(itemProp.Name);
						// targetName ends up holding the short name looked up for the last quest
						// item found.
						names.TryGetValue(itemProp.Name, out targetName);
					}
				}
			}

			// Quests
			questJSData = (JObject) JsonConvert.DeserializeObject(File.ReadAllText(gamedir + "Aki_Data\\Server\\database\\templates\\quests.json"));

			// Hideout
			hideoutJSData = JArray.Parse(File.ReadAllText(gamedir + "Aki_Data\\Server\\database\\hideout\\areas.json"));

			// Runs only after the name tables, quest item list, quests and hideout data above are
			// all loaded.
			GetItems(true);
		}
	}

}
