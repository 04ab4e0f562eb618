/*
 * Handlers and helpers for the main window that build, filter and show a list of items still
 * needed for quests and hideout work. AddToNeededList adds requirements into the shared needed
 * list, keyed by item id and found-in-raid flag. CheckCompleted and CheckBackendCounter then
 * subtract progress already made, sharing questTasks, backend and completedTasks. FilterNeeded
 * turns needed into a sorted view that ShowNeeded spreads over the listboxes columns, and the
 * clipboard, item info, ini update and refresh handlers read that same view. Refresh clears the
 * columns, then on a one-shot timer calls GetItems and compares the old view with the new listbox
 * text to report completed or added items.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Inventory_Tracker
{

    public partial class MainWindow : Window
    {

        /// <summary>
        /// Merges into an existing entry only when both id and raided match, so found-in-raid and
        /// plain requirements for one item stay separate. Example: calls for the same id with
        /// raided false, counts 2 and 3, from quests "A" and "B" leave one entry with needed 5 and
        /// quest "A, B".
        /// </summary>
        private void AddToNeededList(string target, int count, bool raided, string qname)
        {
            // Any requirement name containing "H:" is logged under the hideout category;
            // ShowItemInfo later rewrites that marker to "Hideout: ".
            string category = (qname.Contains("H:")) ? "HIDEOUT" : "QUESTS";
            // targetName is a shared field; when the id is not in names, TryGetValue sets it to
            // null, so the new entry gets a null shortname and FilterNeeded drops it later.
            names.TryGetValue(target, out targetName);
            NeededItem n = needed.Find(
                delegate (NeededItem q) { return q.id == target && q.raided == raided; });
            if (n == null)
            {
                DebugView(String.Format("{0}, new entry for {1} {2} needed", qname, count, targetName), category);
                NeededItem newentry = new NeededItem();
                newentry.id = target;
                newentry.shortname = targetName;
                newentry.needed = count;
                newentry.raided = raided;
                newentry.quest = qname;
                needed.Add(newentry);
            }
            else
            {
                int prevCount = n.needed;
                n.needed += count;
                DebugView(String.Format("{0}, update entry for {1}, from {2} to {3}", qname, targetName, prevCount, n.needed), category);
                // The quest list grows as a comma-separated string, and a name already present as
                // a whole entry is not appended again.
                if ((", " + n.quest + ", ").IndexOf(", " + qname + ", ") == -1)
                    n.quest += ", " + qname;
            }
           
        }

        /// <summary>
        /// Takes a dynamic quest record with qid and completedConditions. The first loop subtracts
        /// the full task count for each completed condition found in questTasks and records its id
        /// in completedTasks. The second loop subtracts partial backend counters for the same qid,
        /// but skips ids recorded as completed, so a finished condition is not subtracted twice.
        /// The first loop must run before the second for that skip to work.
        /// </summary>
        private void CheckCompleted(dynamic quest)
        {
            string qid = quest.qid;
            foreach (dynamic cond in quest.completedConditions)
            {
                string completeId = cond.ToString();
                DebugView("    " + completeId + " in completion list", "QUESTS");
                QuestTask task = questTasks.Find(
                    delegate (QuestTask q) { return q.taskid == completeId; });
                if (task != null)
                {
                    names.TryGetValue(task.target, out targetName);
                    // Relies on AddToNeededList having already created an entry with the task's
                    // target and raided flag.
                    NeededItem n = needed.Find(
                        delegate (NeededItem q) { return q.id == task.target && q.raided == task.raided; });
                    int prevCount = n.needed;
                    n.needed -= task.count;
                    DebugView(String.Format("      task {0} in quest list. Reduce {1} from {2} to {3}", completeId, targetName, prevCount, n.needed), "QUESTS");
                    // Recording the id lets the backend pass below and CheckBackendCounter skip
                    // counters for conditions already subtracted in full.
                    completedTasks.Add(completeId);
                }
                else
                {
                    DebugView("      not in quest list", "QUESTS");
                }
            }

            foreach (Backend b in backend.FindAll(q => q.qid == qid))
            {
                DebugView("    quest " + qid + " found in backend: " + b.id, "QUESTS");
                if (completedTasks.Contains(b.id))
                {
                    DebugView("      already completed", "QUESTS");
                }
                else
                {
                    QuestTask task = questTasks.Find(q => q.taskid == b.id);
                    if (task != null)
                    {
                        names.TryGetValue(task.target, out targetName);
                        NeededItem n = needed.Find(
                            delegate (NeededItem q) { return q.id == task.target && q.raided == task.raided; });
                        n.needed -= b.count;
                        DebugView(String.Format("      reduce {0} by {1}, new count: {2} ({3})", targetName, b.count, n.needed, task.taskid), "QUESTS");
                    }
                }
            }
        }

        /// <summary>
        /// Same backend counter pass as the second half of CheckCompleted, for a quest id given
        /// directly. It reads completedTasks, so completed conditions must be recorded before it
        /// runs. Example: a counter of 3 on a task whose entry needs 5 leaves needed at 2.
        /// </summary>
        private void CheckBackendCounter(string qid)
        {
            DebugView("  Search BackendCounters", "QUESTS");
            foreach (Backend b in backend.FindAll(q => q.qid == qid))
            {
                DebugView("    quest " + qid + " found in backend: " + b.id, "QUESTS");
                if (completedTasks.Contains(b.id))
                {
                    DebugView("      already completed", "QUESTS");
                }
                else
                {
                    QuestTask task = questTasks.Find(q => q.taskid == b.id);
                    if (task != null)
                    {
                        names.TryGetValue(task.target, out targetName);
                        DebugView(String.Format("      reduce {0} by {1} ({2})", targetName, b.count, task.taskid), "QUESTS");
                        NeededItem n = needed.Find(
                           delegate (NeededItem q) { return q.id == task.target && q.raided == task.raided; });
                        n.needed -= b.count;
                    }
                }
            }
        }

        /// <summary>
        /// An item is kept when it is not ignored, still has needed above zero, and either useAll
        /// is set or owning falls short of needed. Example: needed 4 and owning 4 is kept only when
        /// useAll is true. ShowNeeded passes showAll, while the clipboard copy and the ini update
        /// pass false.
        /// </summary>
        private List<NeededItem> FilterNeeded(bool useAll=true)
        {
            List<NeededItem> slist = new List<NeededItem>();
            foreach(NeededItem item in needed)
            {
                if (!ignoredItems.Contains(item.id) && (item.needed > 0) && ((item.needed - item.owning > 0) || useAll))
                {
                    longnames.TryGetValue(item.id, out targetName);
                    // When exactly two entries share a short name, the raided one gets " (fir)"
                    // appended to the stored entry. After that the names differ, so later calls do
                    // not append it again.
                    if ((needed.FindAll(q => q.shortname == item.shortname).Count == 2) && item.raided)
                    {
                        item.shortname += " (fir)";
                    }
                    // Entries with no short name are left out, which also keeps the sort below
                    // from meeting a null name.
                    if (item.shortname != null)
                    {
                        item.longname = targetName;
                        slist.Add(item);
                    }
                }
            }
            // Sorted with string.CompareTo, which compares by the current culture rather than
            // ordinally.
            slist.Sort((a, b) => a.shortname.CompareTo(b.shortname));
            return slist;
        }

        private void ShowNeeded()
        {
            List<NeededItem> slist = FilterNeeded(showAll);
            int maxlists = 5;
            // One column per 160 pixels of width after a 30 pixel margin, capped at five. Example:
            // Width 500 gives 470 / 160 = 2.94, rounded up to 3 columns.
            int numlists = Math.Min((int)Math.Ceiling((this.Width-30) / 160), maxlists);
            int llen = 0;                       // entries in current list
            int listcnt = 0;                    // current list number (column)
            int t = 0;

            foreach (var l in listboxes)        // reset all listboxes
            {
                l.Items.Clear();
            }

            // The integer division runs before the 0.5 is added, so the cast truncates back to the
            // quotient. Because the break test below is llen > perlist, each column takes perlist
            // + 1 rows. Example: 23 items over 3 columns gives perlist 7 and columns of 8, 8 and
            // 7.
            int perlist = (int)((slist.Count / numlists) + 0.5);

            foreach (NeededItem n in slist)
            {
                if (llen > perlist)
                {
                    llen = 0;
                    listcnt += 1;
                }
                // Row text is "short: owning/needed" for found-in-raid items and uses a backslash
                // otherwise. ShowItemInfo and getAllListItems read back the text before the first
                // ':'.
                listboxes[listcnt].Items.Add(String.Format("{0}: {1}", n.shortname, n.owning) + (n.raided ? '/' : '\\') + String.Format("{0} ", n.needed));
                llen += 1;
                t += 1;
            }

            // The total line goes into the last column used; it has no ':', so getAllListItems
            // ignores it.
            listboxes[listcnt].Items.Add(String.Format("{0} items", t));
        }
        /// <summary>
        /// A message is written when its type matches the filter, when the filter is "*", or when
        /// the message has the default "*" type.
        /// </summary>
        private void DebugView(string txt, string type = "*")
        {
            string heading = "[EFT]";
            // type can be: QUESTS, HIDEOUT, BACKEND, INIFILE, DEATHHANDLER, FUNCTIONS
            if (debugFilter == type || debugFilter == "*" || type == "*")
            {
                Trace.Write(heading + " " + txt);
            }
        }

        /// <summary>
        /// Only accepts a file whose text contains the quoted word aki. The chosen path is written
        /// to InventoryTracker.ini in the working directory. Data is reloaded only when a path was
        /// already set, because on first run loading happens elsewhere. If the dialog is cancelled
        /// while no profile is set, the window closes.
        /// </summary>
        private void Setup(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "EFT Profiles (*.json)|*.json";
            openFileDlg.Title = "Select your EFT profile. (Look in [gamedir]\\user\\profiles)";

            bool? result = openFileDlg.ShowDialog();

            if (result == true)
            {
                string txt = File.ReadAllText(openFileDlg.FileName);
                if (txt.IndexOf("\"aki\"") != -1)
                {
                    string prevPath = ProfilePath;
                    ProfilePath = openFileDlg.FileName;
                    File.WriteAllText("InventoryTracker.ini", ProfilePath);
                    if (prevPath != "")    // no data refresh if first run
                    {
                        list1.Items.Clear();
                        GetItems(true);
                    }
                } else
                {
                    MessageBox.Show("Invalid profile.\nProfiles are located in '[game folder]\\user\\profiles'.", "Inventory Tracker");
                    ProfilePath = "";
                }
            }
            else
            {
                if (ProfilePath == "")
                {
                    ProfilePath = "xxx";            // non-empty dummy so we won"t try to initialize
                    Close();
                }
            }

        }
        /// <summary>
        /// Skips 12 characters from the start of the first "username", which covers the key,
        /// closing quote, colon, space and opening quote. It then cuts one character before the
        /// next comma to drop the closing quote. Example: "username": "Bob", yields Bob. It returns
        /// an empty string when the key is absent.
        /// </summary>
        private string GetUsername(string data)
        {
            string username = "";
            int uidx = data.IndexOf("username");
            if (uidx != -1)
            {
                username = data.Substring(uidx + 12);
                username = username.Substring(0, username.IndexOf(",") - 1);
            }
            return username;
        }
        private void ChangeFontSize(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // The new size is based on list1 and moves one point per wheel direction; it is
                // applied to every column only while it stays between 6 and 29.
                double newval = list1.FontSize + Math.Sign(e.Delta);
                if (newval > 5 && newval < 30)
                {
                    foreach (var l in listboxes)
                    {
                        l.FontSize = newval;
                    }
                }
            }
        }
        /// <summary>
        /// Once the window is wider than 300, the four buttons are placed at fixed offsets from the
        /// right edge. The list is redrawn for the new width once needed has entries.
        /// </summary>
        private void UpdSize(object sender, SizeChangedEventArgs e)
        {
            if (this.Width > 300)
            {
                btnSetup.Margin = new Thickness(this.Width - 70, 7, 0, 0);
                btnRefresh.Margin = new Thickness(this.Width - 70, 49, 0, 0);
                btnUpdIni.Margin = new Thickness(this.Width - 115, 7, 0, 0);
                btnShowWhat.Margin = new Thickness(this.Width - 115, 49, 0, 0);
            }
            if (needed.Count == 0)
            {
                list1.Items.Clear();
                list1.Items.Add("initializing...");     // We get a new size msg before init
            }
            else
            {
                ShowNeeded();
            }
        }
        private void CopyList(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.C))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl)||Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Passing false copies only items whose owning count is still below needed, as
                    // quoted ids joined by commas.
                    List<NeededItem> slist = FilterNeeded(false);       // to clipboard always copy ALL needeed
                    string combine = "";
                    foreach (NeededItem item in slist)
                    {
                        combine += "\""+item.id + "\",";
                    }
                    if (combine.Length > 0)
                        Clipboard.SetText(combine.Substring(0, (combine.Length - 1)));
                }
            }
        }
        /// <summary>
        /// Matches the selected row back to an item through the text before the first ':'. The list
        /// is rebuilt with the same showAll flag as ShowNeeded, so shortnames carrying " (fir)"
        /// match. Answering Yes opens a wiki page named from the long name, with spaces turned into
        /// underscores.
        /// </summary>
        private void ShowItemInfo(object sender, MouseButtonEventArgs e)
        {
            List<NeededItem> slist = FilterNeeded(showAll);
            ListBox lst = sender as ListBox;
            if (lst.SelectedItem == null)
            {
                return;
            }
            string stxt = lst.SelectedItem.ToString();
            foreach (NeededItem item in slist)
            {
                // The item whose short name is the whole text before the first ':' is shown.
                if (stxt.Split(':')[0] == item.shortname)
                {
                    string questtxt = item.quest;
                    Trace.WriteLine(questtxt);
                    questtxt = questtxt.Replace("H:", "Hideout: ");

                    this.Topmost = true;
                    if (MessageBox.Show(String.Format("{0} ({1})\nAvailable: {2}\nNeeded: {3}\nFound in Raid? {4}\n{5}\n\nOpen Wiki page?",
                        item.longname, item.id, item.owning, item.needed, item.raided ? "Yes" : "No", questtxt),
                          "Item info", MessageBoxButton.YesNoCancel, MessageBoxImage.Information, MessageBoxResult.OK) == MessageBoxResult.Yes)
                    {
                        if (item.longname != null)
                        {
                            Process.Start(new ProcessStartInfo("https://escapefromtarkov.fandom.com/wiki/" + item.longname.Replace(" ", "_")) { UseShellExecute = true });
                        }
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Switches between showing every needed item and only those still short, then redraws.
        /// </summary>
        private void ShowWhat(object sender, RoutedEventArgs e)
        {
            showAll = !showAll;
            btnShowWhat.Content = showAll ? "*" : "∅";
            ShowNeeded();
        }
        /// <summary>
        /// Reads trainer.ini from the Documents folder and expects a line starting with the
        /// wishlist key whose value is a JSON array. It collects ids of still-short items that are
        /// not already in that array. It then writes them between the first '[' and the next ']'
        /// after "WishlistAuto". Example: short items A and B, with A already wishlisted, give "B"
        /// as the auto list.
        /// </summary>
        private void UpdIni(object sender, RoutedEventArgs e)
        {
            // set wishlist in trainer.ini
            string inifile = Path.Combine(
                       Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Escape from Tarkov\\trainer.ini");
            this.Topmost = true;
            if (File.Exists(inifile))
            {
                string[] lines = File.ReadAllLines(inifile);
                string key = "EFT.Trainer.Features.LootContainers.Wishlist=";
                JArray wishlist = (JArray)JsonConvert.DeserializeObject(
                    Array.Find(lines, l => l.StartsWith(key)).Substring(key.Length));

                List<NeededItem> slist = FilterNeeded(false);
                string jstr = "";
                foreach (NeededItem item in slist)
                {
                    if (!wishlist.Any(t => t.Value<string>() == item.id))
                        jstr += "\"" + item.id + "\",";
                }
                if (jstr.Length > 0)
                    jstr = jstr.Substring(0, jstr.Length-1);
                string inifileSetting = File.ReadAllText(inifile);
                string inifileString = "";
                int idx = inifileSetting.IndexOf("WishlistAuto");
                if (idx != -1)
                {
                    int sidx = inifileSetting.IndexOf("[", idx);
                    int eidx = inifileSetting.IndexOf("]", sidx);
                    // Keeps the text up to and including '[', inserts jstr, and keeps the text
                    // from ']' onward, so the previous auto list is replaced, not merged.
                    inifileString = inifileSetting.Substring(0, sidx + 1) + jstr + inifileSetting.Substring(eidx);
                    File.WriteAllText(inifile, inifileString);
                    MessageBox.Show("trainer.ini has been updated.\nChanges will be effective on the next raid.", "Inventory Tracker");
                }
                else
                {
                    MessageBox.Show("WishlistAuto not found in trainer.ini.", "Inventory Tracker");
                }
            }
            else
            {
                MessageBox.Show("trainer.ini not found.\nIs the trainer installed?");
            }
        }

        /// <summary>
        /// Clears the selection in every other column, so only one row across all listboxes stays
        /// selected.
        /// </summary>
        private void UpdSelection(object sender, SelectionChangedEventArgs e)
        {
            ListBox sel = sender as ListBox;
            foreach (var l in listboxes)
            {
                if (l != sel)
                {
                    l.UnselectAll();
                }
            }
        }
        private void UpdFull(object sender, RoutedEventArgs e)
        {
            // Rereads the profile and reports changes; Upd below only rebuilds from data already
            // loaded.
            Refresh(true);
        }
        private void Upd(object sender, RoutedEventArgs e)
        {
            Refresh(false);
        }
        private void Refresh(bool readProfile=false)
        {
            // The old view is captured before the columns are cleared so it can be compared after
            // GetItems rebuilds them.
            List<NeededItem> oldList = FilterNeeded(showAll);
            int oldcnt = oldList.Count();
            foreach (var l in listboxes)        // reset all listboxes
            {
                l.Items.Clear();
            }
            int t = readProfile ? 250 : 50;     // delay ensures refresh and only does it once
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(t) };
            // Tick is attached after Start. This works because the timer raises Tick on the
            // dispatcher only after this handler returns, and the handler stops the timer on its
            // first tick so GetItems runs once.
            timer.Start();
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                GetItems(readProfile);
                if (!readProfile)  return;
                List<string> newList = getAllListItems();
                int newCnt = newList.Count();
                bool showMsg = false;

                List<NeededItem> info = new List<NeededItem>();
                // An old item whose short name no longer appears in any row is reported as
                // completed.
                foreach (NeededItem item in oldList)     // find completed items
                {
                    if (!newList.Contains(item.shortname))
                    {
                        info.Add(item);
                    }
                }
                string txt = "";
                string heading = "Completed items";
                // New rows are only searched for when the row count grew; the heading then becomes
                // "Added items" even if completed items are also listed.
                if (newCnt > oldcnt)        // find added items
                {
                    foreach (string item in newList)     
                    {
                        bool isNew = true;
                        foreach (NeededItem olditem in oldList)
                        {
                            if (olditem.shortname == item)
                            {
                                isNew = false;
                                break;
                            }
                        }
                        if (isNew)
                        {
                            // An added entry carries only the row text as its long name and no
                            // quest, so the message shows just the name.
                            NeededItem newitem = new NeededItem();
                            newitem.longname = item;
                            info.Add(newitem);
                        }
                    }
                    heading = "Added items";
                    showMsg = true;
                }
                if (info.Count() != 0)
                {
                    foreach (NeededItem item in info)
                    {
                        txt += "  " + item.longname + " " + (item.quest != null ? "-> " + item.quest : "") + "\n";
                    }
                    showMsg = true;
                }
                // Whenever a change is reported, the trainer wishlist is rewritten from the new
                // view.
                if (showMsg)
                {
                    MessageBox.Show(txt, heading);
                   UpdIni(new object(), new RoutedEventArgs());
                }
            };
        }

        /// <summary>
        /// Gathers the text before the first ':' from every row in every column, which is the short
        /// name as ShowNeeded wrote it.
        /// </summary>
        private List<string> getAllListItems()
        {
            List<string> lst = new List<string>();
            foreach (var l in listboxes)
            {
                foreach (var item in l.Items)
                {
                    string txt = item.ToString();
                    if (txt.IndexOf(":") != -1)                // strip shortname
                    {
                        txt = txt.Substring(0, txt.IndexOf(":"));
                        lst.Add(txt);
                    }
                }
            }
            return lst;
        }
    }
}
