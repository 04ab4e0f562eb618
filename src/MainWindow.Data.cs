/*
 * Holds the window's shared static state: the loaded profile's path and text, string lookup maps,
 * fixed id lists, trader and hideout labels, and lists of inventory items, quest tasks, backend
 * entries and needed items. These fields are static, so every MainWindow instance reads and writes
 * the same copies. No methods are declared here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Dynamic;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Inventory_Tracker
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Both start as empty strings, not null, so string calls on them do not throw before a
		/// profile is set.
		/// </summary>
		public static string ProfilePath = "";
		public static string ProfileText = "";
		public static Dictionary<string, string> names = new Dictionary<string,string>();
		public static Dictionary<string, string> longnames = new Dictionary<string,string>();
		public class MapDef {
			public string name;
			public string loot;
			public int count;
		}
		public static List<NeededItem> needed = new List<NeededItem>();
		public static List<InventoryItem> inventory = new List<InventoryItem>();
		/// <summary>
		/// A List, so each Contains is a linear scan over these three ids.
		/// </summary>
		public static List<string> ignoredItems = new List<string> { "5696686a4bdc2da3298b456a", "569668774bdc2da2298b4568", "5449016a4bdc2d6f028b456f" };
		public static List<string> raidItems = new List<string> { "590c2e1186f77425357b6124","5ab8e79e86f7742d8b372e78","58d3db5386f77426186285a0","59f32bb586f774757e1e8442","59f32c3b86f77472a31742f0","545cdb794bdc2d3a198b456a","590c5f0d86f77413997acfab","591afe0186f77431bd616a11","5780cfa52459777dfb276eb1","54491c4f4bdc2db1078b4568" };
		public static List<string> specialQuestItem = new List<string>();
		/// <summary>
		/// Plain string list: nothing here stops the same id from being added twice.
		/// </summary>
		public static List<string> completedTasks = new List<string>();
		public class QuestTask {
			public string id;
			public string taskid;
			public string name;
			public string trader;
			public string target;
			public int count;
			public bool raided;
			public bool done;
		}
		public static List<QuestTask> questTasks = new List<QuestTask>();
		public class InventoryItem {
			public string id;
			public string tpl;
			public bool raided;
		}
		public class Backend {
			public string id;
			public string qid;
			public int count;
		}
		public static List<Backend> backend = new List<Backend>();
		/// <summary>
		/// Each of the 26 labels carries the same "H:" prefix.
		/// </summary>
		public static List<string> hideoutZones = new List<string> {"H:Vents", "H:Security", "H:Lavatory", "H:Stash", "H:Generator", "H:Heating", "H:Water Collector", "H:Medstation", "H:Nutrition Unit", "H:Rest Space", "H:Workbench", "H:Intelligence Center", "H:Shooting Range", "H:Library", "H:Scav Case", "H:Illumination", "H:Place Of Fame", "H:Air Filtrering Unit", "H:Solar Power", "H:Booze Generator", "H:Bitcoin Farm", "H:Christmas Tree", "H:Broken Wall", "H:Gym", "H:Weapon Stand", "H:Area 25" };
		/// <summary>
		/// The indexer throws KeyNotFoundException for any id outside these nine entries, while
		/// TryGetValue returns false instead.
		/// </summary>
		public static Dictionary<string, string> traderNames = new Dictionary<string,string> {
			{ "54cb50c76803fa8b248b4571", "Prapor" },
			{ "54cb57776803fa99248b456e", "Therapist" },
			{ "579dc571d53a0658a154fbec", "Fence" },
			{ "58330581ace78e27b8b10cee", "Skier" },
			{ "5935c25fb3acc3127c3d8cd9", "Peacekeeper" },
			{ "5a7c2eca46aef81a7ca2145d", "Mechanic" },
			{ "5ac3b934156ae10c4430e83c", "Ragman" },
			{ "5c0647fdd443bc2504c2d371", "Jaeger" },
			{ "638f541a29ffd1183d187f57", "Lightkeeper" }
		};
		/// <summary>
		/// Holds two separate counts, needed and owning, so how many are still missing is their
		/// difference, e.g. needed 5 and owning 2 leaves 3.
		/// </summary>
		public class NeededItem {
			public string id;
			public string shortname;
			public string longname;
			public int needed;
			public int owning;
			public bool raided;
			public string quest;
		}
		/// <summary>
		/// Enumerates by key in Comparer&lt;string&gt;.Default order, which is culture-sensitive,
		/// not insertion order.
		/// </summary>
		public static SortedDictionary<string, string> sortedNeeds = new SortedDictionary<string, string>();
		public static List<ListBox> listboxes = new List<ListBox>();
	}
}
