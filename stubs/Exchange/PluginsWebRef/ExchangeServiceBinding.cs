// Stand-in for the Exchange Web Services web-reference proxy of the move-to-Exchange-folder plug-in
// (SelraNix.ML.QAS.Plugins.webref): instead of sending SOAP requests to Exchange it answers them from the
// mailbox store on disk (Stubs.Exchange.MailboxStore, root from the setting "ExchangeStorePath").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Stubs.Exchange;

namespace SelraNix.ML.QAS.Plugins.webref
{
    public class ExchangeServiceBinding
    {
        private const string CATEGORY = "Exchange.StandIn";

        public string Url;
        /// <summary>
        /// Credentials are never read in this stub, whereas the real proxy sends them to
        /// authenticate; the mailbox comes only from ExchangeImpersonation.
        /// </summary>
        public ICredentials Credentials;
        public RequestServerVersion RequestServerVersionValue;
        public ExchangeImpersonationType ExchangeImpersonation;

        private MailboxStore m_store;

        public FindFolderResponseType FindFolder(FindFolderType request)
        {
            FindFolderResponseType response = new FindFolderResponseType();
            response.ResponseMessages = Answer(request.ParentFolderIds, delegate(string id, FindFolderResponseMessageType rm)
            {
                List<BaseFolderType> found = new List<BaseFolderType>();
                // Only direct children are listed, whatever Traversal asks, so a Deep search finds
                // nothing below the first level, unlike Exchange.
                foreach (string child in m_store.ListChildFolders(id))
                {
                    if (Matches(request.Restriction, m_store.GetDisplayName(child)))
                        found.Add(Folder(child));
                }
                rm.RootFolder = new FindFolderParentType();
                rm.RootFolder.Folders = found.ToArray();
                rm.RootFolder.TotalItemsInView = found.Count;
                return rm;
            });
            return response;
        }

        public GetFolderResponseType GetFolder(GetFolderType request)
        {
            GetFolderResponseType response = new GetFolderResponseType();
            response.ResponseMessages = Answer(request.FolderIds, delegate(string id, FolderInfoResponseMessageType rm)
            {
                rm.Folders = new BaseFolderType[] { Folder(id) };
                return rm;
            });
            return response;
        }

        public CreateFolderResponseType CreateFolder(CreateFolderType request)
        {
            CreateFolderResponseType response = new CreateFolderResponseType();
            List<ResponseMessageType> messages = new List<ResponseMessageType>();
            foreach (BaseFolderType folder in request.Folders)
            {
                messages.AddRange(Answer(new BaseFolderIdType[] { request.ParentFolderId.Item }, delegate(string id, FolderInfoResponseMessageType rm)
                {
                    string created = m_store.CreateFolder(id, folder.DisplayName);
                    if (created == null)
                        return Error(rm, ResponseCodeType.ErrorFolderExists, "Folder '" + folder.DisplayName + "' exists or cannot be made.");
                    rm.Folders = new BaseFolderType[] { Folder(created) };
                    return rm;
                }).Items);
            }
            response.ResponseMessages = new ArrayOfResponseMessagesType();
            response.ResponseMessages.Items = messages.ToArray();
            return response;
        }

        public CreateItemResponseType CreateItem(CreateItemType request)
        {
            CreateItemResponseType response = new CreateItemResponseType();
            List<ResponseMessageType> messages = new List<ResponseMessageType>();
            foreach (ItemType item in request.Items.Items)
            {
                messages.AddRange(Answer(new BaseFolderIdType[] { request.SavedItemFolderId.Item }, delegate(string id, ResponseMessageType rm)
                {
                    if (!request.MessageDispositionSpecified || request.MessageDisposition != MessageDispositionType.SaveOnly)
                        return Error(rm, ResponseCodeType.ErrorInvalidOperation, "Only SaveOnly is supported: the stand-in does not send mail.");
                    if (item.MimeContent == null)
                        return Error(rm, ResponseCodeType.ErrorInvalidOperation, "No MimeContent.");
                    string itemId = m_store.CreateItem(id, Convert.FromBase64String(item.MimeContent.Value));
                    Trace.WriteLine("Item " + itemId + " created.", CATEGORY);
                    // The created item's id is only traced; Exchange returns it in the response
                    // message's Items.
                    return rm;
                }).Items);
            }
            response.ResponseMessages = new ArrayOfResponseMessagesType();
            response.ResponseMessages.Items = messages.ToArray();
            return response;
        }

        // Answers one response message per folder id: the impersonated mailbox must exist and own the folder.
        private ArrayOfResponseMessagesType Answer<T>(BaseFolderIdType[] folderIds, Func<string, T, ResponseMessageType> onFolder)
            where T : ResponseMessageType, new()
        {
            if (string.IsNullOrEmpty(Url))
                throw new WebException("The request failed: no URL is set.");
            if (m_store == null)
                m_store = new MailboxStore();
            string mailbox = null;
            if (ExchangeImpersonation != null && ExchangeImpersonation.ConnectingSID != null)
                mailbox = m_store.FindMailbox(Convert.ToString(ExchangeImpersonation.ConnectingSID.Item));

            List<ResponseMessageType> messages = new List<ResponseMessageType>();
            foreach (BaseFolderIdType folderId in folderIds)
            {
                string id = null;
                // Without impersonation every folder fails here with ErrorNonExistentMailbox,
                // whereas Exchange then works on the authenticated user's own mailbox.
                if (mailbox == null)
                {
                    messages.Add(Error(new T(), ResponseCodeType.ErrorNonExistentMailbox, "No mailbox for the impersonated account."));
                    continue;
                }
                if (folderId is DistinguishedFolderIdType)
                    id = m_store.GetDistinguishedFolderId(mailbox, ((DistinguishedFolderIdType)folderId).Id.ToString());
                else if (folderId is FolderIdType && m_store.GetDisplayName(((FolderIdType)folderId).Id) != null
                    && string.Equals(m_store.GetMailboxOfFolder(((FolderIdType)folderId).Id), mailbox, StringComparison.OrdinalIgnoreCase))
                    id = ((FolderIdType)folderId).Id;
                messages.Add(id == null ? Error(new T(), ResponseCodeType.ErrorFolderNotFound, "Folder not found in " + mailbox + ".") : onFolder(id, new T()));
            }
            ArrayOfResponseMessagesType result = new ArrayOfResponseMessagesType();
            result.Items = messages.ToArray();
            return result;
        }

        private static ResponseMessageType Error(ResponseMessageType rm, ResponseCodeType code, string text)
        {
            rm.ResponseClass = ResponseClassType.Error;
            rm.ResponseCode = code;
            rm.MessageText = text;
            return rm;
        }

        private FolderType Folder(string id)
        {
            FolderType folder = new FolderType();
            folder.DisplayName = m_store.GetDisplayName(id);
            folder.FolderId = new FolderIdType();
            folder.FolderId.Id = id;
            return folder;
        }

        private static bool Matches(RestrictionType restriction, string displayName)
        {
            ContainsExpressionType contains = restriction == null ? null : restriction.Item as ContainsExpressionType;
            if (contains == null)
                return true;
            string value = contains.Constant.Value;
            StringComparison comparison = contains.ContainmentComparisonSpecified && contains.ContainmentComparison == ContainmentComparisonType.IgnoreCase
                ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            ContainmentModeType mode = contains.ContainmentModeSpecified ? contains.ContainmentMode : ContainmentModeType.FullString;
            if (mode == ContainmentModeType.Substring)
                return displayName.IndexOf(value, comparison) >= 0;
            // Prefixed mode also reaches this full-string comparison here, unlike Exchange, which
            // matches names that start with the value.
            return string.Equals(displayName, value, comparison);
        }
    }
}
