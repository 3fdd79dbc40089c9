/*
 * Wraps Exchange Web Services SOAP calls that build an authenticated binding, resolve folders,
 * incrementally sync a folder's items and fetch extra item properties. A caller first gets a
 * binding from GetExchangeServerBinding, and every other method takes that binding as its first
 * argument. GetRootFolderId turns a distinguished folder into an id string that GetFolder can
 * search beneath. SyncFolderItemsWithChange returns changed items, and GetItem can then fetch
 * further properties for a list of items. The only state carried between calls is the sync-state
 * string, which the caller keeps and passes back by ref.
 */
using System;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;
using System.Configuration;
namespace SelraNix.ML.AST.EWSPFolders.EWS
{
    class EWSUtil
    {
        /// <summary>
        /// Builds a new binding on every call and caches nothing, so each binding has its own
        /// cookie container and credentials.
        /// </summary>
        public static ExchangeServiceBinding  GetExchangeServerBinding(string exchangePath,    string user, string password, string domain)
        {
            ExchangeServiceBinding exBinding = new ExchangeServiceBinding();
            // The proxy bypass is on by default. Only the exact lowercase value "false" keeps the
            // default proxy. A missing key, "False" or any other text installs an address-less
            // WebProxy, which sends requests directly.
            string bypassProxy = System.Configuration.ConfigurationManager.AppSettings["EWSBypassProxy"];
            if (bypassProxy == null || (!bypassProxy.Equals("false")))
            {
                exBinding.Proxy = new WebProxy();
            }
            exBinding.Url = exchangePath;
            exBinding.Credentials = new NetworkCredential(user, password, domain);
            // Keeps cookies the server sets, so later calls on the same binding send them back.
            exBinding.CookieContainer = new CookieContainer();
            exBinding.RequestServerVersionValue = new RequestServerVersion();
            exBinding.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007_SP1;
            // Appends to the user agent the generated proxy class already has rather than
            // replacing it.
            exBinding.UserAgent += " LANDETROEws";
            return exBinding;
        }

        /// <summary>
        /// Performs one SyncFolderItems round trip of at most numItems changes. A true result means
        /// the server reported the last item in range, so there are no further changes. A false
        /// result means the caller should call again with the updated syncState to get the next
        /// batch.
        /// </summary>
        static public bool SyncFolderItemsWithChange(ExchangeServiceBinding binding, BaseFolderIdType syncFolderId,
            ref string syncState,
            ItemResponseShapeType responseShape, out List<ItemType> createdItems, out List<ItemType> updatedItems,
            out List<ItemIdType> deletedItems, int numItems)
        {
            SyncFolderItemsType request = new SyncFolderItemsType();
            request.ItemShape = responseShape;
            request.MaxChangesReturned = numItems;
            request.SyncFolderId = new TargetFolderIdType();
            request.SyncFolderId.Item = syncFolderId;
            request.SyncState = syncState;

            SyncFolderItemsResponseType response = binding.SyncFolderItems(request);
            // Only the first response message is read because the request names a single folder.
            // Any code other than NoError throws instead of returning false.
            SyncFolderItemsResponseMessageType responseMessage = response.ResponseMessages.Items[0] as SyncFolderItemsResponseMessageType;
            if (responseMessage.ResponseCode != ResponseCodeType.NoError)
            {
                throw new Exception("SyncFolderItems failed with response code: " + responseMessage.ResponseCode.ToString());
            }

            // Each out list stays null unless at least one change of its kind arrives, so callers
            // must null-check all three rather than expect empty lists.
            createdItems = null;
            updatedItems = null;
            deletedItems = null;
            // When there are no changes, this returns true before syncState is reassigned, so the
            // caller's state string comes back unchanged.
            if (responseMessage.Changes.Items == null)
            {
                return true;
            }
            for (int i = 0; i < responseMessage.Changes.Items.Length; i++)
            {
                // ItemsElementName runs parallel to Items, and entry i tells what kind of change
                // Items[i] is. For names [Create, Delete, Create], createdItems gets items 0 and 2
                // and deletedItems gets the id from item 1. Kinds other than these three match no
                // case and are dropped.
                ItemsChoiceType2 itemElementType = responseMessage.Changes.ItemsElementName[i];
                switch (itemElementType)
                {
                    case ItemsChoiceType2.Create:
                        if (createdItems == null)
                        {
                            createdItems = new List<ItemType>();
                        }
                        SyncFolderItemsCreateOrUpdateType createChg = responseMessage.Changes.Items[i] as SyncFolderItemsCreateOrUpdateType;
                        createdItems.Add(createChg.Item);
                        break;
                    case ItemsChoiceType2.Update:
                        if (updatedItems == null)
                        {
                            updatedItems = new List<ItemType>();
                        }
                        SyncFolderItemsCreateOrUpdateType updateChg = responseMessage.Changes.Items[i] as SyncFolderItemsCreateOrUpdateType;
                        updatedItems.Add(updateChg.Item);
                        break;
                    case ItemsChoiceType2.Delete:
                        if (deletedItems == null)
                        {
                            deletedItems = new List<ItemIdType>();
                        }
                        SyncFolderItemsDeleteType deleteChg = responseMessage.Changes.Items[i] as SyncFolderItemsDeleteType;
                        deletedItems.Add(deleteChg.ItemId);
                        break;
                }
            }

            // The new state is handed back only after every change has been copied out.
            syncState = responseMessage.SyncState;
            return responseMessage.IncludesLastItemInRange;
        }

        /// <summary>
        /// Requests the given items with the default shape plus seven extra properties and returns
        /// them keyed by item id string. Only each input item's Id is copied into the request, not
        /// its change key. The items list must be non-null.
        /// </summary>
        public static Dictionary<string, ItemType> GetItem(ExchangeServiceBinding exBinding, List<ItemType> items)
        {
            GetItemType requestGetItems = new GetItemType();
            requestGetItems.ItemShape = new ItemResponseShapeType();
            requestGetItems.ItemShape.BaseShape = DefaultShapeNamesType.Default;

            // Define properties that should be returned for each item
            PathToUnindexedFieldType headers = new PathToUnindexedFieldType();
            headers.FieldURI = UnindexedFieldURIType.itemInternetMessageHeaders;

            PathToUnindexedFieldType internalDate = new PathToUnindexedFieldType();
            internalDate.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;

            // Property Tag defines which property we want to retrieve
            // Property type defines data type of return value
            PathToExtendedFieldType read = new PathToExtendedFieldType();
            // Extended properties are addressed by MAPI property tag plus the declared type the
            // server should return the value as.
            read.PropertyTag = "0x0E69";
            read.PropertyType = MapiPropertyTypeType.Boolean;

            PathToExtendedFieldType sourceKey = new PathToExtendedFieldType();
            sourceKey.PropertyTag = "0x65E0";
            sourceKey.PropertyType = MapiPropertyTypeType.Binary;

            PathToExtendedFieldType messageId = new PathToExtendedFieldType();
            messageId.PropertyTag = "0x1035";
            messageId.PropertyType = MapiPropertyTypeType.String;

            PathToExtendedFieldType fromEmail = new PathToExtendedFieldType();
            fromEmail.PropertyTag = "0x0C1F";
            fromEmail.PropertyType = MapiPropertyTypeType.String;

            // PidTagMessageClass 
            PathToExtendedFieldType messageClass = new PathToExtendedFieldType();
            messageClass.PropertyTag = "0x001A";
            messageClass.PropertyType = MapiPropertyTypeType.String;


            BasePathToElementType[] getPaths = new BasePathToElementType[] { messageId, sourceKey, fromEmail, read, headers, internalDate, messageClass };
            requestGetItems.ItemShape.AdditionalProperties = getPaths;

            // Identify items that we want to retrieve columns for
            requestGetItems.ItemIds = new BaseItemIdType[items.Count];
            int ndx = 0;
            foreach (ItemType itemType in items)
            {
                ItemIdType itemIdType = new ItemIdType();
                itemIdType.Id = itemType.ItemId.Id;
                requestGetItems.ItemIds[ndx] = itemIdType;
                ndx++;
            }
            // get items using pre-defined set of properties
            GetItemResponseType getItemResponse = exBinding.GetItem(requestGetItems);

            // Null comes back only when the response holds no messages. If every message reports
            // an error, the result is an empty dictionary.
            if (getItemResponse.ResponseMessages.Items.Length <= 0)
            {
                return null;
            }

            Dictionary<string, ItemType> ret = new Dictionary<string, ItemType>();
            foreach (ItemInfoResponseMessageType message in getItemResponse.ResponseMessages.Items)
            {
                // Items whose message reports an error are skipped silently, so the result can
                // have fewer entries than the input. If the same id is requested twice and both
                // succeed, Add throws on the second one.
                if (message.ResponseCode == ResponseCodeType.NoError)
                {
                    ItemType item = message.Items.Items[0];
                    ret.Add(item.ItemId.Id, item);
                }

            }

            return ret;
        }
        /// <summary>
        /// Searches under the parent folder id for a folder whose display name equals szFolderName,
        /// and returns the first match or null. A null binding or name returns null without calling
        /// the server, but szParentFolderId is not checked.
        /// </summary>
        public static BaseFolderType GetFolder(ExchangeServiceBinding esb, string szParentFolderId, string szFolderName, FolderQueryTraversalType folderQueryTraversal)
        {
            if ((esb == null) || (szFolderName == null))
            {
                return null;
            }

            FolderIdType[] folderIdArray = new FolderIdType[1];
            folderIdArray[0] = new FolderIdType();
            folderIdArray[0].Id = szParentFolderId;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.AllProperties;

            PathToUnindexedFieldType pathToFolderDisplayName = new PathToUnindexedFieldType();
            pathToFolderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;

            ConstantValueType typeConstantValue = new ConstantValueType();
            typeConstantValue.Value = szFolderName;

            ContainsExpressionType containsExpression = new ContainsExpressionType();
            containsExpression.Constant = typeConstantValue;
            containsExpression.Item = pathToFolderDisplayName;
            // IgnoreCase with FullString mode requires a whole-name match. For example, "Sales"
            // matches "sales" but not "Sales Archive".
            containsExpression.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            containsExpression.ContainmentComparisonSpecified = true;
            containsExpression.ContainmentMode = ContainmentModeType.FullString;
            containsExpression.ContainmentModeSpecified = true;

            RestrictionType restriction = new RestrictionType();
            restriction.Item = containsExpression;


            FindFolderType findFolderType = new FindFolderType();
            // Shallow traversal searches only direct children of the parent, while Deep searches
            // the whole subtree and can find several folders with the same name.
            findFolderType.Traversal = folderQueryTraversal;
            findFolderType.ParentFolderIds = folderIdArray;
            findFolderType.FolderShape = folderShape;
            findFolderType.Restriction = restriction;


            FindFolderResponseType response = esb.FindFolder(findFolderType);
            ResponseMessageType rmt = response.ResponseMessages.Items[0];


            // A failed search returns null rather than throwing, so callers cannot tell a server
            // error from "not found".
            if (rmt.ResponseClass == ResponseClassType.Success)
            {
                FindFolderResponseMessageType ffrmt = (FindFolderResponseMessageType)response.ResponseMessages.Items[0];


                BaseFolderType[] folders = ffrmt.RootFolder.Folders;


                // When several folders match, the first one in the server's returned order wins.
                if (folders.GetLength(0) > 0)
                {
                    return folders[0];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Resolves a distinguished folder name to the concrete id string, which GetFolder can use
        /// as szParentFolderId. A null binding or a non-success response yields null.
        /// </summary>
        public static string GetRootFolderId(ExchangeServiceBinding esb, DistinguishedFolderIdNameType folderType)
        {
            if (esb == null)
            {
                return null;
            }

            DistinguishedFolderIdType[] folderIdArray = new DistinguishedFolderIdType[1];
            folderIdArray[0] = new DistinguishedFolderIdType();
            folderIdArray[0].Id = folderType;


            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.AllProperties;



            GetFolderType getFolderType = new GetFolderType();
            getFolderType.FolderIds = folderIdArray;
            getFolderType.FolderShape = folderShape;


            GetFolderResponseType response = esb.GetFolder(getFolderType);

            // Only the first message is read, matching the single id in the request. The direct
            // cast throws if the message has another type.
            FolderInfoResponseMessageType responseMessage = (FolderInfoResponseMessageType)response.ResponseMessages.Items[0];
            if (responseMessage.ResponseClass == ResponseClassType.Success)
            {
                return responseMessage.Folders[0].FolderId.Id;
            }
            else
            {
                return null;
            }
        }
    }
}
