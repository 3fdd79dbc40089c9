// Stand-in for Exchange's folder synchronization (the sync state behind SyncFolderItems): change detection
// over a MailboxStore folder. A sync state is the base64 text of the items a client has seen, one
// "<item id>\t<last write time ticks>" line each; an empty state has seen nothing.
using System;
using System.Collections.Generic;
using System.Text;

namespace Stubs.Exchange
{
    public partial class MailboxStore
    {
        public enum ChangeKind { Create, Update, Delete }

        public class ItemChange
        {
            public readonly ChangeKind Kind;
            public readonly string ItemId;
            public readonly long Ticks;

            public ItemChange(ChangeKind kind, string itemId, long ticks)
            {
                Kind = kind;
                ItemId = itemId;
                Ticks = ticks;
            }
        }

        // Answers at most maxChanges changes of the folder since syncState and moves syncState past them.
        public List<ItemChange> SyncItems(string folderId, ref string syncState, int maxChanges, out bool includesLastItemInRange)
        {
            Dictionary<string, long> seen = new Dictionary<string, long>();
            if (!string.IsNullOrEmpty(syncState))
            {
                foreach (string line in Encoding.UTF8.GetString(Convert.FromBase64String(syncState)).Split('\n'))
                {
                    if (line.Length == 0)
                        continue;
                    string[] fields = line.Split('\t');
                    seen[fields[0]] = long.Parse(fields[1]);
                }
            }

            List<ItemChange> changes = new List<ItemChange>();
            List<StoreItem> items = ListItems(folderId);
            Dictionary<string, bool> present = new Dictionary<string, bool>();
            foreach (StoreItem item in items)
            {
                long ticks;
                present[item.Id] = true;
                if (!seen.TryGetValue(item.Id, out ticks))
                    changes.Add(new ItemChange(ChangeKind.Create, item.Id, item.LastWriteTimeUtc.Ticks));
                else if (ticks != item.LastWriteTimeUtc.Ticks)
                    changes.Add(new ItemChange(ChangeKind.Update, item.Id, item.LastWriteTimeUtc.Ticks));
            }
            foreach (string id in seen.Keys)
            {
                if (!present.ContainsKey(id))
                    changes.Add(new ItemChange(ChangeKind.Delete, id, 0));
            }

            includesLastItemInRange = changes.Count <= maxChanges;
            if (!includesLastItemInRange)
                changes.RemoveRange(maxChanges, changes.Count - maxChanges);
            foreach (ItemChange change in changes)
            {
                if (change.Kind == ChangeKind.Delete)
                    seen.Remove(change.ItemId);
                else
                    seen[change.ItemId] = change.Ticks;
            }

            StringBuilder state = new StringBuilder();
            foreach (KeyValuePair<string, long> entry in seen)
                state.Append(entry.Key).Append('\t').Append(entry.Value).Append('\n');
            syncState = Convert.ToBase64String(Encoding.UTF8.GetBytes(state.ToString()));
            return changes;
        }
    }
}
