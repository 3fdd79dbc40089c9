// Stand-in for the Exchange Web Services binding (the web reference's ExchangeServiceBinding) that
// EWSUtil calls: GetFolder, FindFolder, SyncFolderItems and GetItem are answered from the mailbox store on
// disk (Stubs.Exchange.MailboxStore, root folder from the setting ExchangeStorePath). Items are read from
// their stored MIME. The mailbox of msgfolderroot and the folders under it is the credentials' user
// (its address, or the local part of one); publicfoldersroot belongs to the whole store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Stubs.Exchange;

namespace SelraNix.ML.AST.EWSPFolders.EWS
{
	public class ExchangeServiceBinding
	{
		/// <summary>
		/// Url, Proxy, CookieContainer, UserAgent and RequestServerVersionValue are never read in
		/// this stub. The generated proxy posts each SOAP request to Url, but here every call is
		/// answered from the mailbox store on disk.
		/// </summary>
		public string Url;
		public ICredentials Credentials;
		public IWebProxy Proxy;
		public CookieContainer CookieContainer;
		public string UserAgent = "Mono Web Services Client Protocol";
		public RequestServerVersion RequestServerVersionValue;

		public GetFolderResponseType GetFolder(GetFolderType request)
		{
			MailboxStore store = new MailboxStore();
			List<ResponseMessageType> messages = new List<ResponseMessageType>();
			foreach (BaseFolderIdType folderId in request.FolderIds)
			{
				FolderInfoResponseMessageType message = new FolderInfoResponseMessageType();
				string id = ResolveFolderId(store, folderId);
				if (store.GetDisplayName(id) == null)
				{
					SetError(message, ResponseCodeType.ErrorFolderNotFound);
				}
				else
				{
					message.Folders = new BaseFolderType[] { ToFolder(store, id) };
				}
				messages.Add(message);
			}
			GetFolderResponseType response = new GetFolderResponseType();
			response.ResponseMessages = ToArray(messages);
			return response;
		}

		public FindFolderResponseType FindFolder(FindFolderType request)
		{
			MailboxStore store = new MailboxStore();
			List<ResponseMessageType> messages = new List<ResponseMessageType>();
			foreach (BaseFolderIdType folderId in request.ParentFolderIds)
			{
				FindFolderResponseMessageType message = new FindFolderResponseMessageType();
				string id = ResolveFolderId(store, folderId);
				if (store.GetDisplayName(id) == null)
				{
					SetError(message, ResponseCodeType.ErrorFolderNotFound);
				}
				else
				{
					List<BaseFolderType> found = new List<BaseFolderType>();
					// Any traversal other than Deep, SoftDeleted included, lists only live child
					// folders here, whereas Exchange answers SoftDeleted with the soft-deleted
					// folders.
					CollectFolders(store, id, request.Traversal == FolderQueryTraversalType.Deep, request.Restriction, found);
					message.RootFolder = new FindFolderParentType();
					message.RootFolder.Folders = found.ToArray();
				}
				messages.Add(message);
			}
			FindFolderResponseType response = new FindFolderResponseType();
			response.ResponseMessages = ToArray(messages);
			return response;
		}

		public SyncFolderItemsResponseType SyncFolderItems(SyncFolderItemsType request)
		{
			MailboxStore store = new MailboxStore();
			SyncFolderItemsResponseMessageType message = new SyncFolderItemsResponseMessageType();
			string id = ResolveFolderId(store, request.SyncFolderId.Item as BaseFolderIdType);
			if (store.GetDisplayName(id) == null)
			{
				SetError(message, ResponseCodeType.ErrorFolderNotFound);
			}
			else
			{
				try
				{
					string syncState = request.SyncState;
					bool includesLast;
					List<MailboxStore.ItemChange> changes = store.SyncItems(id, ref syncState, request.MaxChangesReturned, out includesLast);
					message.SyncState = syncState;
					message.IncludesLastItemInRange = includesLast;
					message.Changes = new SyncFolderItemsChangesType();
					if (changes.Count > 0)
					{
						message.Changes.Items = new object[changes.Count];
						message.Changes.ItemsElementName = new ItemsChoiceType2[changes.Count];
					}
					for (int i = 0; i < changes.Count; i++)
					{
						if (changes[i].Kind == MailboxStore.ChangeKind.Delete)
						{
							SyncFolderItemsDeleteType delete = new SyncFolderItemsDeleteType();
							delete.ItemId = new ItemIdType();
							delete.ItemId.Id = changes[i].ItemId;
							message.Changes.Items[i] = delete;
							message.Changes.ItemsElementName[i] = ItemsChoiceType2.Delete;
						}
						else
						{
							SyncFolderItemsCreateOrUpdateType change = new SyncFolderItemsCreateOrUpdateType();
							change.Item = ToItem(store, store.FindItem(changes[i].ItemId), request.ItemShape);
							message.Changes.Items[i] = change;
							message.Changes.ItemsElementName[i] = changes[i].Kind == MailboxStore.ChangeKind.Create ? ItemsChoiceType2.Create : ItemsChoiceType2.Update;
						}
					}
				}
				catch (FormatException)
				{
					SetError(message, ResponseCodeType.ErrorInvalidSyncStateData);
				}
			}
			SyncFolderItemsResponseType response = new SyncFolderItemsResponseType();
			response.ResponseMessages = ToArray(new List<ResponseMessageType> { message });
			return response;
		}

		public GetItemResponseType GetItem(GetItemType request)
		{
			MailboxStore store = new MailboxStore();
			List<ResponseMessageType> messages = new List<ResponseMessageType>();
			foreach (BaseItemIdType itemId in request.ItemIds)
			{
				ItemInfoResponseMessageType message = new ItemInfoResponseMessageType();
				ItemIdType id = itemId as ItemIdType;
				MailboxStore.StoreItem item = id == null ? null : store.FindItem(id.Id);
				if (item == null)
				{
					SetError(message, ResponseCodeType.ErrorItemNotFound);
				}
				else
				{
					message.Items = new ArrayOfRealItemsType();
					message.Items.Items = new ItemType[] { ToItem(store, item, request.ItemShape) };
				}
				messages.Add(message);
			}
			GetItemResponseType response = new GetItemResponseType();
			response.ResponseMessages = ToArray(messages);
			return response;
		}

		private string ResolveFolderId(MailboxStore store, BaseFolderIdType folderId)
		{
			if (folderId is FolderIdType)
			{
				return ((FolderIdType)folderId).Id;
			}
			if (folderId is DistinguishedFolderIdType)
			{
				return store.GetDistinguishedFolderId(GetMailbox(store), ((DistinguishedFolderIdType)folderId).Id.ToString());
			}
			return null;
		}

		private string GetMailbox(MailboxStore store)
		{
			NetworkCredential credential = Credentials as NetworkCredential;
			if (credential == null || string.IsNullOrEmpty(credential.UserName))
			{
				return null;
			}
			if (store.FindMailbox(credential.UserName) != null)
			{
				return credential.UserName;
			}
			foreach (string dir in Directory.GetDirectories(store.Root))
			{
				if (Path.GetFileName(dir).StartsWith(credential.UserName + "@", StringComparison.OrdinalIgnoreCase))
				{
					return Path.GetFileName(dir);
				}
			}
			return null;
		}

		private static void CollectFolders(MailboxStore store, string parentId, bool deep, RestrictionType restriction, List<BaseFolderType> found)
		{
			foreach (string child in store.ListChildFolders(parentId))
			{
				if (Matches(restriction, store.GetDisplayName(child)))
				{
					found.Add(ToFolder(store, child));
				}
				if (deep)
				{
					CollectFolders(store, child, true, restriction, found);
				}
			}
		}

		private static bool Matches(RestrictionType restriction, string displayName)
		{
			// Only a Contains restriction filters here; any other restriction, such as IsEqualTo,
			// lets every folder through, unlike Exchange, which applies it.
			ContainsExpressionType contains = restriction == null ? null : restriction.Item as ContainsExpressionType;
			if (contains == null)
			{
				return true;
			}
			StringComparison comparison = contains.ContainmentComparisonSpecified && contains.ContainmentComparison == ContainmentComparisonType.IgnoreCase
				? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			switch (contains.ContainmentModeSpecified ? contains.ContainmentMode : ContainmentModeType.FullString)
			{
				case ContainmentModeType.Substring:
					return displayName.IndexOf(contains.Constant.Value, comparison) >= 0;
				case ContainmentModeType.Prefixed:
					return displayName.StartsWith(contains.Constant.Value, comparison);
				default:
					return string.Equals(displayName, contains.Constant.Value, comparison);
			}
		}

		private static FolderType ToFolder(MailboxStore store, string folderId)
		{
			// Only the id and display name are filled here, whatever the FolderShape, while
			// Exchange's Default shape also returns counts such as ChildFolderCount.
			FolderType folder = new FolderType();
			folder.FolderId = new FolderIdType();
			folder.FolderId.Id = folderId;
			folder.DisplayName = store.GetDisplayName(folderId);
			return folder;
		}

		private static ItemType ToItem(MailboxStore store, MailboxStore.StoreItem item, ItemResponseShapeType shape)
		{
			ItemType result = new ItemType();
			result.ItemId = new ItemIdType();
			result.ItemId.Id = item.Id;
			// BaseShape is ignored: without AdditionalProperties only the ItemId comes back, even
			// for Default or AllProperties, which in Exchange return the item's standard
			// properties.
			if (shape == null || shape.AdditionalProperties == null)
			{
				return result;
			}
			List<InternetHeaderType> headers = ReadHeaders(store.ReadItem(item.Id));
			List<ExtendedPropertyType> extended = new List<ExtendedPropertyType>();
			foreach (BasePathToElementType path in shape.AdditionalProperties)
			{
				PathToUnindexedFieldType field = path as PathToUnindexedFieldType;
				PathToExtendedFieldType tag = path as PathToExtendedFieldType;
				if (field != null && field.FieldURI == UnindexedFieldURIType.itemInternetMessageHeaders)
				{
					result.InternetMessageHeaders = headers.ToArray();
				}
				else if (field != null && field.FieldURI == UnindexedFieldURIType.itemDateTimeReceived)
				{
					result.DateTimeReceived = item.CreationTimeUtc.ToLocalTime();
					result.DateTimeReceivedSpecified = true;
				}
				else if (tag != null)
				{
					string value = ReadProperty(tag.PropertyTag, item, headers);
					if (value != null)
					{
						ExtendedPropertyType property = new ExtendedPropertyType();
						property.ExtendedFieldURI = tag;
						property.Item = value;
						extended.Add(property);
					}
				}
			}
			if (extended.Count > 0)
			{
				result.ExtendedProperty = extended.ToArray();
			}
			return result;
		}

		// MAPI property tags answered from the MIME headers: PidTagInternetMessageId, PidTagSenderEmailAddress,
		// PidTagMessageClass, PidTagRead (a "Status" header holding R, as mail files mark read mail), PidTagSourceKey.
		private static string ReadProperty(string propertyTag, MailboxStore.StoreItem item, List<InternetHeaderType> headers)
		{
			switch (propertyTag.ToUpperInvariant())
			{
				case "0X1035":
					return GetHeader(headers, "Message-ID");
				case "0X0C1F":
					string sender = GetHeader(headers, "Sender") ?? GetHeader(headers, "From");
					if (sender != null && sender.IndexOf('<') >= 0 && sender.IndexOf('>') > sender.IndexOf('<'))
					{
						sender = sender.Substring(sender.IndexOf('<') + 1, sender.IndexOf('>') - sender.IndexOf('<') - 1);
					}
					return sender == null ? null : sender.Trim();
				// Every item reports IPM.Note here, whereas Exchange returns the item's own
				// message class.
				case "0X001A":
					return "IPM.Note";
				case "0X0E69":
					string status = GetHeader(headers, "Status");
					return status != null && status.IndexOf('R') >= 0 ? "true" : "false";
				// Exchange returns the store-assigned source key; here it is the item id's UTF-8
				// bytes in base64.
				case "0X65E0":
					return Convert.ToBase64String(Encoding.UTF8.GetBytes(item.Id));
				default:
					return null;
			}
		}

		private static string GetHeader(List<InternetHeaderType> headers, string name)
		{
			foreach (InternetHeaderType header in headers)
			{
				if (string.Equals(header.HeaderName, name, StringComparison.OrdinalIgnoreCase))
				{
					return header.Value;
				}
			}
			return null;
		}

		private static List<InternetHeaderType> ReadHeaders(byte[] mime)
		{
			List<InternetHeaderType> headers = new List<InternetHeaderType>();
			StringReader reader = new StringReader(Encoding.GetEncoding("iso-8859-1").GetString(mime));
			string line;
			while ((line = reader.ReadLine()) != null && line.Length > 0)
			{
				if ((line[0] == ' ' || line[0] == '\t') && headers.Count > 0)
				{
					headers[headers.Count - 1].Value += " " + line.Trim();
				}
				else if (line.IndexOf(':') > 0)
				{
					InternetHeaderType header = new InternetHeaderType();
					header.HeaderName = line.Substring(0, line.IndexOf(':'));
					header.Value = line.Substring(line.IndexOf(':') + 1).Trim();
					headers.Add(header);
				}
			}
			return headers;
		}

		private static void SetError(ResponseMessageType message, ResponseCodeType code)
		{
			message.ResponseClass = ResponseClassType.Error;
			message.ResponseCode = code;
			// MessageText is just the code's name here, while Exchange sends a readable sentence.
			message.MessageText = code.ToString();
		}

		private static ArrayOfResponseMessagesType ToArray(List<ResponseMessageType> messages)
		{
			ArrayOfResponseMessagesType array = new ArrayOfResponseMessagesType();
			array.Items = messages.ToArray();
			return array;
		}
	}
}
