// Stand-in for the Microsoft Exchange mailbox store behind Exchange Web Services.
//
// MailboxStore keeps mailboxes, folders and items as plain files under a root folder, taken from the
// appSettings key "ExchangeStorePath" or else the environment variable of the same name (a relative path
// is taken from the application's base folder). Each mailbox is a folder named after its primary SMTP
// address (<root>/alice@example.com); a mailbox exists when its folder exists. Its distinguished folders
// are "msgfolderroot" (<mailbox>/Top of Information Store) and the mailbox folders under it (inbox ->
// "Inbox", sentitems -> "Sent Items", ... see DistinguishedFolders); "publicfoldersroot" is the store-wide
// folder <root>/Public Folders. Distinguished folders are made on first use. Every other folder is a
// sub-folder named after its display name. A folder id is the folder's path relative to the root with '/'
// separators, an item id the relative path of its .eml file (a new GUID name), so both stay stable.
// Members: FindMailbox(address) -> stored address or null; GetDistinguishedFolderId(mailbox, name) -> id or
// null (unknown mailbox or name); GetDisplayName(folderId) -> name or null when the folder does not exist;
// GetMailboxOfFolder(folderId); ListChildFolders(folderId) -> child ids; CreateFolder(parentId, displayName)
// -> new id, or null when the parent is missing or a child of that name (ignoring case) exists;
// CreateItem(folderId, mime) -> item id; ListItems(folderId) -> StoreItem (Id, FolderId, FilePath,
// CreationTimeUtc, LastWriteTimeUtc); FindItem(itemId) -> StoreItem or null; ReadItem(itemId) -> MIME bytes.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace Stubs.Exchange
{
    public partial class MailboxStore
    {
        public const string SETTING = "ExchangeStorePath";

        public const string MSGFOLDERROOT = "msgfolderroot";
        public const string PUBLICFOLDERSROOT = "publicfoldersroot";

        private const string MSGFOLDERROOT_NAME = "Top of Information Store";
        private const string PUBLICFOLDERSROOT_NAME = "Public Folders";

        // distinguished name -> display name of the mailbox folders directly under msgfolderroot
        public static readonly string[,] DistinguishedFolders = new string[,]
        {
            { "inbox", "Inbox" },
            { "outbox", "Outbox" },
            { "sentitems", "Sent Items" },
            { "deleteditems", "Deleted Items" },
            { "drafts", "Drafts" },
            { "junkemail", "Junk E-mail" },
            { "calendar", "Calendar" },
            { "contacts", "Contacts" },
            { "tasks", "Tasks" },
            { "notes", "Notes" },
            { "journal", "Journal" },
        };

        private readonly string m_root;

        public MailboxStore()
            : this(ReadSetting())
        {
        }

        public MailboxStore(string root)
        {
            if (string.IsNullOrEmpty(root))
                throw new InvalidOperationException("Mailbox store: the setting " + SETTING + " is not set.");
            m_root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root));
            Directory.CreateDirectory(m_root);
        }

        public string Root { get { return m_root; } }

        private static string ReadSetting()
        {
            string root = ConfigurationManager.AppSettings[SETTING];
            if (string.IsNullOrEmpty(root))
                root = Environment.GetEnvironmentVariable(SETTING);
            return root;
        }

        public string FindMailbox(string address)
        {
            if (string.IsNullOrEmpty(address))
                return null;
            foreach (string dir in Directory.GetDirectories(m_root))
            {
                string name = Path.GetFileName(dir);
                if (name.IndexOf('@') > 0 && string.Equals(name, address.Trim(), StringComparison.OrdinalIgnoreCase))
                    return name;
            }
            return null;
        }

        public string GetDistinguishedFolderId(string mailbox, string distinguishedName)
        {
            string id = null;
            if (string.Equals(distinguishedName, PUBLICFOLDERSROOT, StringComparison.OrdinalIgnoreCase))
            {
                id = PUBLICFOLDERSROOT_NAME;
            }
            else
            {
                mailbox = FindMailbox(mailbox);
                if (mailbox == null)
                    return null;
                if (string.Equals(distinguishedName, MSGFOLDERROOT, StringComparison.OrdinalIgnoreCase))
                    id = mailbox + "/" + MSGFOLDERROOT_NAME;
                for (int i = 0; i < DistinguishedFolders.GetLength(0); i++)
                {
                    if (string.Equals(distinguishedName, DistinguishedFolders[i, 0], StringComparison.OrdinalIgnoreCase))
                        id = mailbox + "/" + MSGFOLDERROOT_NAME + "/" + DistinguishedFolders[i, 1];
                }
            }
            if (id != null)
                Directory.CreateDirectory(ToPath(id));
            return id;
        }

        public string GetDisplayName(string folderId)
        {
            if (string.IsNullOrEmpty(folderId) || !Directory.Exists(ToPath(folderId)))
                return null;
            return Path.GetFileName(ToPath(folderId));
        }

        public string GetMailboxOfFolder(string folderId)
        {
            return folderId.Split('/')[0];
        }

        public List<string> ListChildFolders(string folderId)
        {
            List<string> children = new List<string>();
            foreach (string dir in Directory.GetDirectories(ToPath(folderId)))
                children.Add(folderId + "/" + Path.GetFileName(dir));
            children.Sort(StringComparer.OrdinalIgnoreCase);
            return children;
        }

        public string CreateFolder(string parentId, string displayName)
        {
            if (GetDisplayName(parentId) == null || string.IsNullOrEmpty(displayName)
                || displayName.IndexOfAny(new char[] { '/', '\\' }) >= 0)
                return null;
            foreach (string child in ListChildFolders(parentId))
            {
                if (string.Equals(GetDisplayName(child), displayName, StringComparison.OrdinalIgnoreCase))
                    return null;
            }
            string id = parentId + "/" + displayName;
            Directory.CreateDirectory(ToPath(id));
            return id;
        }

        public string CreateItem(string folderId, byte[] mime)
        {
            if (GetDisplayName(folderId) == null)
                return null;
            string id = folderId + "/" + Guid.NewGuid().ToString("N") + ".eml";
            File.WriteAllBytes(ToPath(id), mime);
            return id;
        }

        public List<StoreItem> ListItems(string folderId)
        {
            List<StoreItem> items = new List<StoreItem>();
            foreach (string file in Directory.GetFiles(ToPath(folderId), "*.eml"))
                items.Add(new StoreItem(folderId + "/" + Path.GetFileName(file), folderId, file));
            items.Sort(delegate(StoreItem a, StoreItem b) { return a.CreationTimeUtc.CompareTo(b.CreationTimeUtc); });
            return items;
        }

        public StoreItem FindItem(string itemId)
        {
            if (string.IsNullOrEmpty(itemId) || !itemId.EndsWith(".eml") || !File.Exists(ToPath(itemId)))
                return null;
            return new StoreItem(itemId, itemId.Substring(0, itemId.LastIndexOf('/')), ToPath(itemId));
        }

        public byte[] ReadItem(string itemId)
        {
            StoreItem item = FindItem(itemId);
            return item == null ? null : File.ReadAllBytes(item.FilePath);
        }

        private string ToPath(string id)
        {
            return Path.Combine(m_root, id.Replace('/', Path.DirectorySeparatorChar));
        }

        public class StoreItem
        {
            public readonly string Id;
            public readonly string FolderId;
            public readonly string FilePath;
            public readonly DateTime CreationTimeUtc;
            public readonly DateTime LastWriteTimeUtc;

            public StoreItem(string id, string folderId, string filePath)
            {
                Id = id;
                FolderId = folderId;
                FilePath = filePath;
                CreationTimeUtc = File.GetCreationTimeUtc(filePath);
                LastWriteTimeUtc = File.GetLastWriteTimeUtc(filePath);
            }
        }
    }
}
