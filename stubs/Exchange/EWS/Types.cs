// Stand-in for the Exchange Web Services proxy types (the web reference's generated classes) that
// SelraNix.ML.AST.EWSPFolders.EWS.EWSUtil uses: requests, responses and enums, members used only.
// ExchangeServiceBinding.cs answers the requests from the mailbox store on disk (stubs/Exchange/Store).
using System;

namespace SelraNix.ML.AST.EWSPFolders.EWS
{
	/// <summary>
	/// The generated proxy classes carry XML serialization attributes (the EWS types namespace,
	/// element names, XmlInclude for derived types). None are declared here, so an XmlSerializer
	/// would use these types' own .NET names.
	/// </summary>
	public enum ExchangeVersionType { Exchange2007, Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013 }
	public enum ResponseClassType { Success, Warning, Error }
	public enum ResponseCodeType { NoError, ErrorFolderNotFound, ErrorItemNotFound, ErrorInvalidSyncStateData, ErrorInternalServerError }
	public enum ItemsChoiceType2 { Create, Update, Delete, ReadFlagChange }
	public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }
	public enum UnindexedFieldURIType { folderDisplayName, itemInternetMessageHeaders, itemDateTimeReceived }
	public enum MapiPropertyTypeType { Binary, Boolean, Integer, String, SystemTime }
	public enum ContainmentComparisonType { Exact, IgnoreCase }
	public enum ContainmentModeType { FullString, Prefixed, Substring }
	public enum FolderQueryTraversalType { Shallow, Deep, SoftDeleted }
	public enum DistinguishedFolderIdNameType { calendar, contacts, deleteditems, drafts, inbox, journal, notes, outbox, sentitems, tasks, msgfolderroot, publicfoldersroot, root, junkemail, searchfolders, voicemail }

	public class RequestServerVersion
	{
		public ExchangeVersionType Version;
	}

	public abstract class BaseFolderIdType
	{
	}
	public class FolderIdType : BaseFolderIdType
	{
		public string Id;
	}
	public class DistinguishedFolderIdType : BaseFolderIdType
	{
		public DistinguishedFolderIdNameType Id;
	}
	public class TargetFolderIdType
	{
		public object Item;
	}
	public abstract class BaseItemIdType
	{
	}
	public class ItemIdType : BaseItemIdType
	{
		public string Id;
	}

	public abstract class BasePathToElementType
	{
	}
	public class PathToUnindexedFieldType : BasePathToElementType
	{
		public UnindexedFieldURIType FieldURI;
	}
	public class PathToExtendedFieldType : BasePathToElementType
	{
		public string PropertyTag;
		public MapiPropertyTypeType PropertyType;
	}

	public class ItemResponseShapeType
	{
		public DefaultShapeNamesType BaseShape;
		public BasePathToElementType[] AdditionalProperties;
	}
	public class FolderResponseShapeType
	{
		public DefaultShapeNamesType BaseShape;
	}

	public class InternetHeaderType
	{
		public string HeaderName;
		public string Value;
	}
	public class ExtendedPropertyType
	{
		public PathToExtendedFieldType ExtendedFieldURI;
		public object Item;
	}
	public class ItemType
	{
		public ItemIdType ItemId;
		public InternetHeaderType[] InternetMessageHeaders;
		public DateTime DateTimeReceived;
		public bool DateTimeReceivedSpecified;
		public ExtendedPropertyType[] ExtendedProperty;
	}
	public class BaseFolderType
	{
		public FolderIdType FolderId;
		public string DisplayName;
	}
	public class FolderType : BaseFolderType
	{
	}

	public class ConstantValueType
	{
		public string Value;
	}
	public abstract class SearchExpressionType
	{
	}
	public class ContainsExpressionType : SearchExpressionType
	{
		public BasePathToElementType Item;
		public ConstantValueType Constant;
		public ContainmentModeType ContainmentMode;
		public bool ContainmentModeSpecified;
		public ContainmentComparisonType ContainmentComparison;
		public bool ContainmentComparisonSpecified;
	}
	public class RestrictionType
	{
		public SearchExpressionType Item;
	}

	public class SyncFolderItemsType
	{
		public ItemResponseShapeType ItemShape;
		public TargetFolderIdType SyncFolderId;
		public string SyncState;
		public int MaxChangesReturned;
	}
	public class GetItemType
	{
		public ItemResponseShapeType ItemShape;
		public BaseItemIdType[] ItemIds;
	}
	public class FindFolderType
	{
		public FolderResponseShapeType FolderShape;
		public RestrictionType Restriction;
		public BaseFolderIdType[] ParentFolderIds;
		public FolderQueryTraversalType Traversal;
	}
	public class GetFolderType
	{
		public FolderResponseShapeType FolderShape;
		public BaseFolderIdType[] FolderIds;
	}

	public class ResponseMessageType
	{
		public string MessageText;
		public ResponseCodeType ResponseCode;
		public ResponseClassType ResponseClass;
	}
	public class ArrayOfResponseMessagesType
	{
		public ResponseMessageType[] Items;
	}
	public class BaseResponseMessageType
	{
		public ArrayOfResponseMessagesType ResponseMessages;
	}
	public class SyncFolderItemsResponseType : BaseResponseMessageType
	{
	}
	public class GetItemResponseType : BaseResponseMessageType
	{
	}
	public class FindFolderResponseType : BaseResponseMessageType
	{
	}
	public class GetFolderResponseType : BaseResponseMessageType
	{
	}

	public class SyncFolderItemsCreateOrUpdateType
	{
		public ItemType Item;
	}
	public class SyncFolderItemsDeleteType
	{
		public ItemIdType ItemId;
	}
	public class SyncFolderItemsChangesType
	{
		public object[] Items;
		public ItemsChoiceType2[] ItemsElementName;
	}
	public class SyncFolderItemsResponseMessageType : ResponseMessageType
	{
		public string SyncState;
		public bool IncludesLastItemInRange;
		public SyncFolderItemsChangesType Changes;
	}
	public class ArrayOfRealItemsType
	{
		public ItemType[] Items;
	}
	public class ItemInfoResponseMessageType : ResponseMessageType
	{
		public ArrayOfRealItemsType Items;
	}
	public class FindFolderParentType
	{
		public BaseFolderType[] Folders;
	}
	public class FindFolderResponseMessageType : ResponseMessageType
	{
		public FindFolderParentType RootFolder;
	}
	public class FolderInfoResponseMessageType : ResponseMessageType
	{
		public BaseFolderType[] Folders;
	}
}
