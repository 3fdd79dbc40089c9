// Stand-in for the request, response and enum types of the Exchange Web Services web-reference proxy of the
// move-to-Exchange-folder plug-in (SelraNix.ML.QAS.Plugins.webref), with the members that plug-in uses.
namespace SelraNix.ML.QAS.Plugins.webref
{
    /// <summary>
    /// Plain data classes and enums shaped like the Exchange Web Services request and response
    /// types: public fields only, with no XML serialization attributes and no request logic, nested
    /// into requests such as FindFolderType and read back from ArrayOfResponseMessagesType.
    /// </summary>
    public enum ExchangeVersionType { Exchange2007, Exchange2007_SP1, Exchange2010 }

    public class RequestServerVersion
    {
        public ExchangeVersionType Version;
    }

    public class ExchangeImpersonationType
    {
        public ConnectingSIDType ConnectingSID;
    }

    public class ConnectingSIDType
    {
        public object Item;
    }

    public enum DistinguishedFolderIdNameType
    {
        calendar, contacts, deleteditems, drafts, inbox, journal, notes, outbox, sentitems, tasks,
        msgfolderroot, publicfoldersroot, junkemail
    }

    public abstract class BaseFolderIdType { }

    public class FolderIdType : BaseFolderIdType
    {
        /// <summary>
        /// The EWS FolderId also carries a ChangeKey; this stub keeps only Id.
        /// </summary>
        public string Id;
    }

    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        /// <summary>
        /// In EWS a distinguished folder id can also name a Mailbox and a ChangeKey; this stub has
        /// only Id.
        /// </summary>
        public DistinguishedFolderIdNameType Id;
    }

    public class TargetFolderIdType
    {
        public BaseFolderIdType Item;
    }

    public class BaseFolderType
    {
        public FolderIdType FolderId;
        public string DisplayName;
    }

    public class FolderType : BaseFolderType { }

    public enum FolderQueryTraversalType { Shallow, Deep, SoftDeleted }

    public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

    public class FolderResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
    }

    public abstract class BasePathToElementType { }

    /// <summary>
    /// The EWS schema lists many unindexed field URIs; this stub has only the folder display name.
    /// </summary>
    public enum UnindexedFieldURIType { folderDisplayName }

    public class PathToUnindexedFieldType : BasePathToElementType
    {
        public UnindexedFieldURIType FieldURI;
    }

    public enum MapiPropertyTypeType { Boolean, Binary, Integer, String }

    public class PathToExtendedFieldType : BasePathToElementType
    {
        public string PropertyTag;
        public MapiPropertyTypeType PropertyType;
    }

    public abstract class SearchExpressionType { }

    public enum ContainmentModeType { FullString, Substring }

    public enum ContainmentComparisonType { Exact, IgnoreCase }

    public class ConstantValueType
    {
        public string Value;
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

    public abstract class BasePagingType { }

    public class FractionalPageViewType : BasePagingType
    {
        public int MaxEntriesReturned;
        public bool MaxEntriesReturnedSpecified;
        public int Numerator;
        public int Denominator;
    }

    public class FindFolderType
    {
        public FolderQueryTraversalType Traversal;
        public FolderResponseShapeType FolderShape;
        public BaseFolderIdType[] ParentFolderIds;
        public RestrictionType Restriction;
        public BasePagingType Item;
    }

    public class GetFolderType
    {
        public BaseFolderIdType[] FolderIds;
        public FolderResponseShapeType FolderShape;
    }

    public class CreateFolderType
    {
        public TargetFolderIdType ParentFolderId;
        public BaseFolderType[] Folders;
    }

    public enum MessageDispositionType { SaveOnly, SendOnly, SendAndSaveCopy }

    public class MimeContentType
    {
        public string Value;
    }

    public class ExtendedPropertyType
    {
        public PathToExtendedFieldType ExtendedFieldURI;
        public object Item;
    }

    public class ItemType
    {
        public MimeContentType MimeContent;
        public string ItemClass;
        public ExtendedPropertyType[] ExtendedProperty;
    }

    public class MessageType : ItemType
    {
        public bool IsRead;
        public bool IsReadSpecified;
    }

    public class NonEmptyArrayOfAllItemsType
    {
        public ItemType[] Items;
    }

    public class CreateItemType
    {
        public MessageDispositionType MessageDisposition;
        public bool MessageDispositionSpecified;
        public TargetFolderIdType SavedItemFolderId;
        public NonEmptyArrayOfAllItemsType Items;
    }

    public enum ResponseClassType { Success, Warning, Error }

    public enum ResponseCodeType
    {
        /// <summary>
        /// The EWS ResponseCodeType defines far more codes; only these five exist in this stub.
        /// </summary>
        NoError, ErrorFolderExists, ErrorFolderNotFound, ErrorInvalidOperation, ErrorNonExistentMailbox
    }

    public class ResponseMessageType
    {
        public ResponseClassType ResponseClass;
        public ResponseCodeType ResponseCode;
        public string MessageText;
    }

    public class FolderInfoResponseMessageType : ResponseMessageType
    {
        public BaseFolderType[] Folders;
    }

    public class FindFolderParentType
    {
        public BaseFolderType[] Folders;
        public int TotalItemsInView;
    }

    public class FindFolderResponseMessageType : ResponseMessageType
    {
        public FindFolderParentType RootFolder;
    }

    public class ArrayOfResponseMessagesType
    {
        public ResponseMessageType[] Items;
    }

    public class FindFolderResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    public class GetFolderResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    public class CreateFolderResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    public class CreateItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }
}
