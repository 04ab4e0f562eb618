/*
 * Builds the list of items the player still needs for quests and hideout upgrades, then counts how
 * many of each the inventory already holds. Quest hand-over conditions come from questJSData and
 * the profile's repeatable quests. The profile's quest statuses decide which of those tasks are
 * added to the needed list. Hideout stage requirements come from hideoutJSData and are checked
 * against the profile's area and trader levels. Inventory matches are added to each entry's owning
 * count before ShowNeeded displays the result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Inventory_Tracker
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Resets needed, completedTasks and questTasks on every call, so repeated calls rebuild
		/// the lists instead of appending to them; with readProfile false the ProfileText already
		/// in memory is parsed again instead of rereading ProfilePath.
		/// </summary>
		private void GetItems(bool readProfile = true)
		{
			if (readProfile) { ProfileText = File.ReadAllText(ProfilePath); }

			profileJSData = (JObject)JsonConvert.DeserializeObject(ProfileText);
			Title = $"Inventory Tracker ({GetUsername(ProfileText)})";

			needed = new List<NeededItem>();
			completedTasks.Clear();
			List<InventoryItem> inventory = new List<InventoryItem>();

			bool quests_for_collector = optQuestsCurr.IsChecked == true && chkCollector.IsChecked == true;
			questTasks = new List<QuestTask>();

			foreach (JProperty item in questJSData)
			{
				string questName = questJSData[item.Name].QuestName;
				// TryGetValue leaves traderName null when the trader id is unknown, so the task
				// name then starts with ": ".
				traderNames.TryGetValue(questJSData[item.Name].traderId.ToString(), out traderName);

				// The quest with this literal _id is left out of questTasks entirely unless
				// chkCollector is checked.
				if (chkCollector.IsChecked == false
					&& questJSData[item.Name]._id == "5c51aac186f77432ea65c552")
					continue;

				foreach (dynamic condition in questJSData[item.Name].conditions.AvailableForFinish)
				{
					// Only hand-over and leave-at-location conditions name an item and count, so
					// every other condition type is skipped.
					if (!(condition._parent == "HandoverItem" ||
						condition._parent == "LeaveItemAtLocation"))
						continue;

					string target = condition._props.target[0];
					names.TryGetValue(target, out targetName);
					QuestTask task = new QuestTask();
					task.id = item.Name;
					task.taskid = condition._props.id;
					task.name = traderName + ": " + questName;
					task.target = target;
					task.count = (int)condition._props.value;
					// A missing onlyFoundInRaid flag is treated as false, so any copy of the item
					// satisfies the task.
					task.raided = condition._props.onlyFoundInRaid != null
						? (bool)condition._props.onlyFoundInRaid : false;

					// Targets listed in specialQuestItem never enter questTasks, so they are never
					// added to the needed list.
					if (!specialQuestItem.Contains(target))
					{
						questTasks.Add(task);
						DebugView($"{item.Name}, {questName}, {condition._props.id}, {targetName}: {condition._props.value}", "QUESTS");
					}
				}
			}

			dynamic repeatQuestsJSData = profileJSData["characters"]["pmc"]["RepeatableQuests"];
			DebugView($"Repeat quests", "QUESTS");
			foreach (dynamic box in repeatQuestsJSData)
			{
				DebugView($"  {box.name}", "QUESTS");
				foreach (dynamic activeQuest in box.activeQuests)
				{
					// Only repeatable quests of type Completion are read, and their conditions are
					// taken without the _parent or specialQuestItem filters used above; every such
					// task requires found-in-raid items.
					if (activeQuest.type == "Completion")
					{
						string questId = activeQuest._id;
						traderNames.TryGetValue(activeQuest.traderId.ToString(), out traderName);

						DebugView($"    {activeQuest._id}", "QUESTS");
						foreach (dynamic condition in activeQuest.conditions.AvailableForFinish)
						{
							string target = condition._props.target[0];
							names.TryGetValue(target, out targetName);
							QuestTask task = new QuestTask();
							task.id = questId;
							task.taskid = condition._props.id;
							task.name = traderName + ": Find and Transfer";
							task.target = target;
							task.count = (int)condition._props.value;
							task.raided = true;

							questTasks.Add(task);
							DebugView($"      Find and transfer, {condition._props.id}, {targetName}: {condition._props.value}", "QUESTS");
						}
					}
				}
			}

			dynamic inventoryJSData = profileJSData["characters"]["pmc"]["Inventory"]["items"];
			// Each inventory entry is one element in the list and is later counted as one item.
			foreach (dynamic item in inventoryJSData)
			{
				// An item counts as raided only when its upd.SpawnedInSession flag is true.
				bool spawnedInSession = (bool?)((JToken)item).SelectToken("upd.SpawnedInSession") == true;
				InventoryItem inventoryItem = new InventoryItem()
				{
					id = item._id,
					tpl = item._tpl,
					raided = spawnedInSession
				};
				inventory.Add(inventoryItem);
				names.TryGetValue(inventoryItem.tpl, out targetName);
			}

			backend = new List<Backend>();
			dynamic backendJSData = profileJSData["characters"]["pmc"]["BackendCounters"];
			DebugView($"Check BackendCounters, length: {backendJSData.ToString().Length}", "QUESTS");
			foreach (JProperty counterProperty in backendJSData)
			{
				// Reads each counter again by its property name so that id, qid and value can be
				// read as dynamic members.
				dynamic counter = profileJSData["characters"]["pmc"]["BackendCounters"][counterProperty.Name];
				Backend backendCounter = new Backend()
				{
					id = counter.id,
					qid = counter.qid,
					count = counter.value
				};
				backend.Add(backendCounter);
				DebugView($"  BackendCounters add: {counter.id}, {counter.qid}, {counter.value}", "QUESTS");
			}

			dynamic questsJSData = profileJSData["characters"]["pmc"]["Quests"];
			DebugView($"Search quest tasks", "QUESTS");
#pragma warning disable IDE0028 // Simplify collection initialization
			// Status may be stored as a word or as its number, so both spellings are accepted.
			List<string> startedType = new List<string>() { "Started", "2" };
			List<string> endedType = new List<string>() { "Success", "4", "Failed", "5" };
#pragma warning restore IDE0028 // Simplify collection initialization
			foreach (var quest in questsJSData)
			{
				string status = quest.status.ToString();

				// Tasks of started quests are marked done and added to the needed list right away;
				// CheckCompleted then receives the quest entry and the loop moves on.
				if (startedType.Contains(status))
				{
					DebugView($" quest {quest.qid}, {status}", "QUESTS");
					string questId = quest.qid;
					foreach (var task in questTasks.FindAll(p => p.id == questId))
					{
						task.done = true;
						AddToNeededList(task.target, task.count, task.raided, task.name);
					}
					CheckCompleted(quest);
					continue;
				}

				// Finished or failed quests only mark their tasks done, which keeps them out of
				// the pass below.
				if (endedType.Contains(status))
				{
					foreach (var task in questTasks.FindAll(p => p.id == (string)quest.qid))
					{
						task.done = true;
					}
				}
			}
			// Tasks of quests with no started or ended status are added when optQuestsAll is
			// checked; with only the chkCollector option set, the single quest id checked above is
			// the only one added.
			if (optQuestsAll.IsChecked == true || quests_for_collector)
			{
				foreach (var questTask in questTasks)
				{
					if (questTask.done == true)
						continue;
					bool need_this = optQuestsAll.IsChecked == true;
					if (questTask.id == "5c51aac186f77432ea65c552"
						&& optQuestsCurr.IsChecked == true && quests_for_collector)
						need_this = true;

					if (need_this)
						AddToNeededList(questTask.target, questTask.count, questTask.raided, questTask.name);
				}
			}

			var hideoutAll = optHideoutAll.IsChecked == true;

			Dictionary<int, int> hideoutLevels = new Dictionary<int, int>();
			Dictionary<int, bool> finishedHideout = new Dictionary<int, bool>();
			dynamic hideoutAreas = profileJSData["characters"]["pmc"]["Hideout"]["Areas"];
			// Area types 16 and 21 are left out of the level maps; Add throws if the profile lists
			// any other area type twice.
			foreach (var hideout in hideoutAreas)
			{
				if (hideout.type != 16
					&& hideout.type != 21)
				{
					int level = (int)hideout.level;
					int type = (int)hideout.type;
					hideoutLevels.Add(type, level);
					// finishedHideout holds the area's constructing flag, and areas where it is
					// true are skipped in the requirement pass.
					finishedHideout.Add(type, hideout["constructing"] == true);
				}
			}

			Dictionary<string, int> tradersInfo = new Dictionary<string, int>();
			dynamic tradersJSData = profileJSData["characters"]["pmc"]["TradersInfo"];
			foreach (dynamic trader in tradersJSData)
			{
				tradersInfo.Add(
					(string)trader.Name, (int)tradersJSData[trader.Name]["loyaltyLevel"]);
			}
			
#pragma warning disable IDE0029 // Use coalesce expression
#pragma warning disable IDE0031 // Use null propagation
#pragma warning disable IDE0019 // Use pattern matching
			foreach (JToken item in hideoutJSData)
			{
				int areaType = (int)item["type"];
				dynamic stages = item["stages"];
				if (Array.IndexOf(ignoreHideoutAreas, areaType.ToString()) != -1)
				{
					DebugView($"ignore area {areaType}", "HIDEOUT");
					continue;
				}
				if (hideoutLevels.ContainsKey(areaType) && !finishedHideout[areaType])
				{
					int currentLevel = hideoutLevels[areaType];

					// Areas already at level 4 contribute no requirements.
					if (currentLevel == 4)
						continue;

					DebugView($"=====================================================", "HIDEOUT");
					DebugView($"area: {areaType}, {hideoutZones[areaType].Substring(2)}; {currentLevel}", "HIDEOUT");
					foreach (dynamic stage in stages)
					{
						int level = int.Parse(stage.Name);
						// Normally only the next stage counts; for example, at level 1 only stage
						// 2 is read, while optHideoutAll takes stages 2, 3 and up.
						if (level == currentLevel + 1 || (level > currentLevel && hideoutAll))
						{
							dynamic requirements = item["stages"][stage.Name]["requirements"];
							bool canBuild = true;

							// preLevel loosens each requirement by one level unless optHideoutCurr
							// is checked; with a required level of 2 and a current level of 1, 1 <
							// 2 blocks the stage, while 1 < 1 lets it through.
							int preLevel = optHideoutCurr.IsChecked == true ? 0 : 1;
							// With optHideoutAll checked no prerequisite is tested, so every later
							// stage's items are listed.
							if (hideoutAll != true)
							{
								foreach (dynamic requirement in requirements)
								{
									string traitText = requirement.ToString();
									// The requirement kind is found by searching its JSON text for
									// a key name rather than by reading a type field.
									if (traitText.IndexOf("requiredLevel") != -1)
									{
										int requiredLevel = requirement.requiredLevel;
										int requiredArea = requirement.areaType;
										// hideoutLevels lacks areas 16 and 21 and any area not in
										// the profile, so a requirement naming one of them throws
										// here.
										DebugView($"  needs {hideoutZones[requiredArea].Substring(2)} @ {requiredLevel}, is {hideoutLevels[requiredArea]}", "HIDEOUT");
										if (hideoutLevels[requiredArea] < requiredLevel - preLevel
											&& Array.IndexOf(ignoreHideoutAreas, requiredArea.ToString()) == -1)
										{
											canBuild = false;
											break;
										}
									}
									if (traitText.IndexOf("loyaltyLevel") != -1)
									{
										string name = requirement.traderId;
										int loyaltyLevel = requirement.loyaltyLevel;
										DebugView($"  needs trader {name} @ {loyaltyLevel}, is {tradersInfo[name]}", "HIDEOUT");
										// The trader id must be present in TradersInfo, or the
										// dictionary lookup throws.
										if (tradersInfo[name] < loyaltyLevel - preLevel)
										{
											canBuild = false;
											break;
										}
									}
								}
							}
							if (canBuild)
							{
								foreach (dynamic requirement in requirements)
								{
									string traitText = requirement.ToString();
									if (traitText.IndexOf("templateId") != -1)
									{
										string templateId = requirement.templateId;
										int count = 1;
										// Item requirements without a count are taken as needing
										// one item.
										if (requirement.count != null)
											count = requirement.count;
										names.TryGetValue(templateId, out targetName);
										DebugView($"  {level}: {templateId}, {targetName}: {count}", "HIDEOUT");
										string zone = hideoutZones[areaType] + $" {level}";
										// The zone label carries the stage number, and hideout
										// items are never restricted to found-in-raid.
										AddToNeededList(templateId, count, false, zone);
									}
								}
							}
						}
					}
				}
			}

			DebugView("Check Inventory:","INVENTORY");
			foreach (InventoryItem item in inventory)
			{
				names.TryGetValue(item.tpl, out targetName);
				DebugView($"    {item.tpl}, {targetName}, {item.raided}", "INVENTORY");
			}

			for (int idx = 0; idx < needed.Count; idx++)
			{
				NeededItem item = needed[idx];
				// A found-in-raid need matches only raided inventory items, while any other need
				// matches every copy of the template.
				List<InventoryItem> hits = inventory.FindAll(p => p.tpl == item.id
					&&
					(item.raided == false
					|| (item.raided == true && p.raided == true)));
				names.TryGetValue(item.id, out targetName);
				DebugView($"  checking {item.id}, {targetName}, {(item.raided == true ? "raided":"not raided")}: {hits.Count}", "INVENTORY");
				if (hits.Count != 0)
				{
					DebugView($"    {hits.Count} available", "INVENTORY");
					// owning grows by the number of matching inventory entries, not by any stack
					// size stored in them.
					needed[idx].owning += hits.Count;
				}
				else
					DebugView($"    not found", "INVENTORY");
			}

			DebugView($"Needed:", "SUMMARY");

			ShowNeeded();
		}

	}
}
