using System;
using System.Web.Services.Protocols;
using SelraNix.ML.QAS.Plugins.webref;

namespace SelraNix.ML.QAS.Plugins {
	/// <summary>
	/// Helper class for various WS Find* calls.
	/// </summary>
	internal class WSFindHelper
	{
		/// <summary>
		/// Maximum number of levels in a destination folder path.
		/// </summary>
		private const int MAXFOLDERLEVEL = 7;

		/// <summary>
		/// Trace category string.
		/// </summary>
		private const string CATEGORY = "QAS.MTEF";

		/// <summary>
		/// ExchangeServiceBinding binding used for communication
		/// with MS Exchange Web Service.
		/// </summary>
		private ExchangeServiceBinding m_binding;

		/// <summary>
		/// Stores the GetFolders response data for the current call.
		/// </summary>
		private ResponseMessageType[] m_getFoldersResponse;

		/// <summary>
		/// WSCreateHelper class used to create folders.
		/// </summary>
		private WSCreateHelper m_createHelper;

		/// <summary>
		/// Indicates whether tracing to console is used.
		/// </summary>
		private const bool TraceToConsole = false;
		#region Public methods

		public WSFindHelper(ExchangeServiceBinding binding) {
			m_binding = binding;
		}

		public FolderIdType FindFolder(string sPath) {
			sPath = sPath.Trim(" \\/".ToCharArray());
			ConsoleTrace("FindFolder: " + sPath);

			string[] folderStrings = null;
			if (sPath.IndexOf('\\') > -1 || sPath.IndexOf('/') > -1) {
				folderStrings = sPath.Split("\\/".ToCharArray());

				if (folderStrings.Length > MAXFOLDERLEVEL) {
					ConsoleTrace("WARNING: Destination folder exceeds maximum folder level: " + MAXFOLDERLEVEL);
					return null;
				}

				FolderIdType parentId = GetFirstFolderIdType(folderStrings[0]);
				FolderIdType subFolder = null;
				bool createSubFolders = false;

				//loop through remaining folder strings to construct the full path
				for (int i = 1; i < folderStrings.Length; i++) {
					if (createSubFolders) {
						if (m_createHelper.CreateFolder(folderStrings[i], parentId)) {
							parentId = FindSubfolderFromFolder(folderStrings[i], parentId);
						} else {
							ConsoleTrace("ERROR: Could not create folder " + folderStrings[i]);
							return null;
						}
					} else {
						subFolder = FindSubfolderFromFolder(folderStrings[i], parentId);
						if (subFolder == null) {
							if (m_createHelper == null) {
								m_createHelper = new WSCreateHelper(m_binding);
							}
							if (m_createHelper.CreateFolder(folderStrings[i], parentId)) {
								parentId = FindSubfolderFromFolder(folderStrings[i], parentId);
								if (i < folderStrings.Length - 1) {
									createSubFolders = true;//no need to check subfolders from now
								}
							} else {
								ConsoleTrace("ERROR: Could not create folder " + folderStrings[i]);
								return null;
							}
						} else {
							parentId = subFolder;
						}
					}
				}
				return parentId;
			} else {
				if (sPath.Length == 0) {
					ConsoleTrace("WARNING: No destination folder specified!");
					return null;
				} else {
					return GetFirstFolderIdType(sPath);
				}
			}
		}

		public FolderIdType FindSubfolderFromFolder(string sSubFolderName, DistinguishedFolderIdNameType dfint) {
			ConsoleTrace(String.Format("Searching for <{0}> subfolder in <{1}> folder...", sSubFolderName, dfint));
			DistinguishedFolderIdType dfid = new DistinguishedFolderIdType();
			dfid.Id = dfint;
			BaseFolderIdType[] ids = new BaseFolderIdType[] { dfid };
			return SearchSubfolderInFolders(sSubFolderName, ids);
		}

		public FolderIdType FindSubfolderFromFolder(string sSubFolderName, FolderIdType folderId) {
			ConsoleTrace(String.Format("Searching for <{0}> subfolder...", sSubFolderName));
			BaseFolderIdType[] ids = new BaseFolderIdType[] { folderId };
			return SearchSubfolderInFolders(sSubFolderName, ids);
		}
		#endregion

		#region Private methods
		private FolderIdType SearchSubfolderInFolders(string sSubFolderName, BaseFolderIdType[] parentFolderIds) {
			FolderIdType folderId;

			sSubFolderName = sSubFolderName.Trim();
			FindFolderType ffType = new FindFolderType();
			ffType.Traversal = FolderQueryTraversalType.Shallow;
			ffType.FolderShape = new FolderResponseShapeType();
			ffType.FolderShape.BaseShape = DefaultShapeNamesType.Default;
			ffType.ParentFolderIds = parentFolderIds;

			RestrictionType rt = new RestrictionType();
			PathToUnindexedFieldType dnuif = new PathToUnindexedFieldType();
			dnuif.FieldURI = UnindexedFieldURIType.folderDisplayName;

			ContainsExpressionType cet = new ContainsExpressionType();
			cet.ContainmentMode = ContainmentModeType.Substring;
			cet.ContainmentModeSpecified = true;
			cet.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
			cet.ContainmentComparisonSpecified = true;
			cet.Item = dnuif;
			ConstantValueType cvt = new ConstantValueType();
			cvt.Value = sSubFolderName;
			cet.Constant = cvt;

			rt.Item = cet;
			ffType.Restriction = rt;

			FractionalPageViewType fpv = new FractionalPageViewType();
			fpv.MaxEntriesReturned = 1024;
			fpv.MaxEntriesReturnedSpecified = true;
			fpv.Numerator = 1;
			fpv.Denominator = 1024;
			ffType.Item = fpv;

			try {
				FindFolderResponseType response = m_binding.FindFolder(ffType);
				ResponseMessageType[] rms = response.ResponseMessages.Items;
				//Only one response message is returned if successful...
				ResponseCodeType responseCode = rms[0].ResponseCode;
				if (responseCode != ResponseCodeType.NoError) {
					ConsoleTrace("ERROR: " + rms[0].MessageText);
					return null;
				} else {
					foreach (ResponseMessageType rmt in rms) {
						FindFolderResponseMessageType ffrmt = rmt as FindFolderResponseMessageType;
						FindFolderParentType ffpt = ffrmt.RootFolder;
						ConsoleTrace("Root folder has total subfolders matching search folder = " + ffpt.TotalItemsInView);

						foreach (BaseFolderType baseFolder in ffpt.Folders) {
							if (baseFolder is FolderType) {
								FolderType folder = baseFolder as FolderType;
								folderId = folder.FolderId;
								ConsoleTrace("Folder: <" + folder.DisplayName + "> Id=" + folderId.Id);
								if (String.Compare(folder.DisplayName.Trim(), sSubFolderName, true) == 0) {
									return folderId;
								}
							}
						}
					}
					//if null is returned we should create the folder...
					return null;
				}
			} catch (Exception e) {
				ConsoleTrace("ERROR: " + e.Message);
				return null;
			}
		}

		private FolderIdType GetFirstFolderIdType(string sFirstFolder) {
			//check if it's a DistinguishedFolder
			DistinguishedFolderIdNameType dfint;
			if (GetDistinguishedFolderIdNameTypeForDistinguishedFolder(sFirstFolder, out dfint)) {
				return GetFolderIdTypeForDistinguishedFolder(sFirstFolder);
			} else {
				//search in mailbox root to find the first folder
				FolderIdType folder = FindSubfolderFromFolder(sFirstFolder, DistinguishedFolderIdNameType.msgfolderroot);
				if (folder == null) {
					if (m_createHelper == null) {
						m_createHelper = new WSCreateHelper(m_binding);
					}
					m_createHelper.CreateFolder(sFirstFolder, DistinguishedFolderIdNameType.msgfolderroot);
					folder = FindSubfolderFromFolder(sFirstFolder, DistinguishedFolderIdNameType.msgfolderroot);
				}
				return folder;
			}
		}

		/// <summary>
		/// Get all distinguished Ids in additional array.
		/// </summary>
		private BaseFolderIdType[] GetAllDistinguishedFolderIdsForRequest() {
			BaseFolderIdType[] ids = null;
			try {
				Array names = Enum.GetValues(typeof(DistinguishedFolderIdNameType));
				ids = new BaseFolderIdType[names.Length];

				for (int i = 0; i < names.Length; i++) {
					DistinguishedFolderIdType dfid = new DistinguishedFolderIdType();
					dfid.Id = (DistinguishedFolderIdNameType)names.GetValue(i);
					ids[i] = dfid;
				}
			} catch (Exception e) {
				ConsoleTrace("ERROR:[GADFIFR()] " + e.Message);
			}

			return ids;
		}

		/// <summary>
		/// This method uses GetFolder and retrieves all standard folders in the
		/// Exchange Mailbox. Its result is used for getting the distinguished
		/// identifier in GetDistinguishedFolderIdNameTypeForDistinguishedFolder and
		/// the folder Id in GetFolderIdTypeForDistinguishedFolder methods.
		/// BaseShape is set to Default to provide maximum information for
		/// the folder types.
		/// </summary>
		private ResponseMessageType[] GetFoldersRequest() {
			try {
				GetFolderType gfType = new GetFolderType();
				gfType.FolderIds = GetAllDistinguishedFolderIdsForRequest();
				gfType.FolderShape = new FolderResponseShapeType();
				gfType.FolderShape.BaseShape = DefaultShapeNamesType.Default;

				GetFolderResponseType response = m_binding.GetFolder(gfType);
				ConsoleTrace("Returning response for GetFoldersRequest...");
				return response.ResponseMessages.Items;
			} catch (Exception e) {
				ConsoleTrace("ERROR:[GetFoldersRequest()] " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Get the distinguished folder identifier for the display name
		/// of a standard folder.
		/// </summary>
		private bool GetDistinguishedFolderIdNameTypeForDistinguishedFolder(string sFolderName,
																			out DistinguishedFolderIdNameType dfint) {
			try {
				sFolderName = sFolderName.Trim();
				ConsoleTrace("GetDistinguishedFolderIdNameTypeForDistinguishedFolder: " + sFolderName);
				if (m_getFoldersResponse == null) {
					m_getFoldersResponse = GetFoldersRequest();
				}
				if (m_getFoldersResponse == null) {
					dfint = DistinguishedFolderIdNameType.inbox;
					return false;
				}

				ResponseMessageType[] rmt = m_getFoldersResponse;
				Array values = Enum.GetValues(typeof(DistinguishedFolderIdNameType));

				for (int i = 0; i < rmt.Length; i++) {
					FolderInfoResponseMessageType fi = rmt[i] as FolderInfoResponseMessageType;
					//the responses are in the order of the requested distinguished folder ids
					if (fi.ResponseClass == ResponseClassType.Success &&
						String.Compare(fi.Folders[0].DisplayName.Trim(),
									   sFolderName, true) == 0) {
						ConsoleTrace("Returning DistinguishedFolderIdNameType...");
						dfint = (DistinguishedFolderIdNameType)values.GetValue(i);
						return true;
					}
				}
				ConsoleTrace("Could not find DistinguishedFolderIdNameType.");
			} catch (Exception e) {
				ConsoleTrace("ERROR:[GDFINTFDF()] " + e.Message);
			}
			dfint = DistinguishedFolderIdNameType.inbox;
			return false;
		}

		/// <summary>
		/// Get the folder id for the display name of a standard folder.
		/// </summary>
		private FolderIdType GetFolderIdTypeForDistinguishedFolder(string sFolderName) {
			try {
				sFolderName = sFolderName.Trim();
				ConsoleTrace("GetFolderIdTypeForDistinguishedFolder: " + sFolderName);
				if (m_getFoldersResponse == null) {
					m_getFoldersResponse = GetFoldersRequest();
				}
				if (m_getFoldersResponse == null) {
					return null;
				}

				ResponseMessageType[] rmt = m_getFoldersResponse;
				Array values = Enum.GetValues(typeof(DistinguishedFolderIdNameType));

				for (int i = 0; i < rmt.Length; i++) {
					FolderInfoResponseMessageType fi = rmt[i] as FolderInfoResponseMessageType;
					//the responses are in the order of the requested distinguished folder ids
					if (fi.ResponseClass == ResponseClassType.Success &&
						String.Compare(fi.Folders[0].DisplayName.Trim(),
									   sFolderName, true) == 0) {
						ConsoleTrace("Returning FolderIdType...");
						return fi.Folders[0].FolderId;
					}
				}
				ConsoleTrace("WARNING: Could not find FolderIdType!");
			} catch (Exception e) {
				ConsoleTrace("ERROR:[GFITFDF()] " + e.Message);
			}
			return null;
		}
		private void ConsoleTrace(string message) {
			System.Diagnostics.Trace.WriteLine(message, CATEGORY);
		}
		#endregion
	}
}
