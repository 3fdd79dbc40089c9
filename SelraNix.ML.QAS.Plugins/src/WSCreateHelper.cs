/*
 * Wraps Exchange Web Services create operations on a binding supplied by the caller.
 * CreateItemFromMIME reads a MIME file into memory with ReadFully, Base64-encodes it, and saves it
 * as an unread message in a given folder without sending it. The two CreateFolder overloads both
 * build one CreateFolder request, for a parent given by folder ID or by distinguished folder name.
 * Every public method reports success as a bool and only logs exceptions.
 */
using System;
using System.IO;

using MEC;
using SelraNix.ML.QAS.Plugins;
using SelraNix.ML.QAS.Plugins.webref;


using System.Diagnostics;


namespace SelraNix.ML.QAS.Plugins
{
    class WSCreateHelper
    {
        private const string CATEGORY = "QAS.MTEF";


        SelraNix.ML.QAS.Plugins.webref.ExchangeServiceBinding m_binding = null;

        private const bool TraceToConsole = false;




        /// <summary>
        /// The binding is used as given, including any impersonation the caller set on it.
        /// </summary>
        public WSCreateHelper(SelraNix.ML.QAS.Plugins.webref.ExchangeServiceBinding binding)
        {
            m_binding = binding;
        }


         public bool CreateFolder(string sFolderName, FolderIdType parentFolderId)
         {
             return CreateFolderRequest(sFolderName, parentFolderId);
         }

         /// <summary>
         /// Wraps the distinguished name in a DistinguishedFolderIdType so both overloads share one
         /// request builder.
         /// </summary>
         public bool CreateFolder(string sFolderName, DistinguishedFolderIdNameType parentDistFolderIdNameType)
         {
             DistinguishedFolderIdType distfolderIdType = new DistinguishedFolderIdType();
             distfolderIdType.Id = parentDistFolderIdNameType;

             return CreateFolderRequest(sFolderName, distfolderIdType);
         }



        //
        //
        private bool CreateFolderRequest(string sFolderName, BaseFolderIdType targetFolderId)
        {
             // Sends a request for a single folder and returns true at the first response message
             // whose class is Success. Each message is read as FolderInfoResponseMessageType, and
             // any exception, whether from the call or from that cast, gives false.
             try
             {
                 // Form the CreateFolder request
                 //
                 ConsoleTrace ("CreateFolder: " + sFolderName);

                 // Create the folder object
                //
                 FolderType folder = new FolderType();
                 folder.DisplayName = sFolderName;
  

                 // Determine where to create folder
				 TargetFolderIdType parentFolder = new TargetFolderIdType();
				 parentFolder.Item = targetFolderId;
 

                 // Create the CreateFolder request
                 //
                 CreateFolderType request = new CreateFolderType();
                 request.Folders = new FolderType[] { folder };
                 request.ParentFolderId = parentFolder;


                 // Call the EWS Web service
                 CreateFolderResponseType response = m_binding.CreateFolder(request); 

                 // Deal with CreateFolder response information here...
                 ResponseMessageType[] rmta = response.ResponseMessages.Items;
                 foreach (ResponseMessageType rmt in rmta) 
                 {
                     SelraNix.ML.QAS.Plugins.webref.FolderInfoResponseMessageType foirmt = (SelraNix.ML.QAS.Plugins.webref.FolderInfoResponseMessageType)rmt;

                    if (foirmt.ResponseClass == SelraNix.ML.QAS.Plugins.webref.ResponseClassType.Success) {
                        ConsoleTrace("Folder created successfully.");
                        return true;
                    }
                }

                // Reached when no response message reports success, for example when the folder
                // already exists and the server returns an error.
                return false;
             }
             catch (Exception ex)
             {
                 ConsoleTrace(ex.Message);
                 return false;
             }
            
        }





        public static string LastError = "";


        public bool CreateItemFromMIME(string sFilePath, FolderIdType folderIdType)
        {
            ConsoleTrace("CreateFromMIME...");

            FileStream loFile = null;
            try
            {
                // The file is opened read-only and closed in the finally block on every path.
                loFile = new FileStream(sFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // The file's current length is used as the starting buffer size, so a file of
                // stable size is read into an exact-size array.
                byte[] inbuf = ReadFully(loFile, loFile.Length);

                SelraNix.ML.QAS.Plugins.webref.CreateItemType ci = new SelraNix.ML.QAS.Plugins.webref.CreateItemType();
                // SaveOnly stores the message in the target folder without sending it.
                ci.MessageDisposition = SelraNix.ML.QAS.Plugins.webref.MessageDispositionType.SaveOnly;
                ci.MessageDispositionSpecified = true;

				TargetFolderIdType destFolder = new TargetFolderIdType();
				destFolder.Item = folderIdType;
 
                ci.SavedItemFolderId = destFolder;

                ci.Items = new SelraNix.ML.QAS.Plugins.webref.NonEmptyArrayOfAllItemsType();

                SelraNix.ML.QAS.Plugins.webref.MessageType message = new SelraNix.ML.QAS.Plugins.webref.MessageType();

                SelraNix.ML.QAS.Plugins.webref.MimeContentType mcontent = new SelraNix.ML.QAS.Plugins.webref.MimeContentType();
                //Convert the Mime Content into Base64 as they're expecting it 
                mcontent.Value = Convert.ToBase64String(inbuf);
                SelraNix.ML.QAS.Plugins.webref.ExtendedPropertyType messageFlags = new SelraNix.ML.QAS.Plugins.webref.ExtendedPropertyType();
                SelraNix.ML.QAS.Plugins.webref.PathToExtendedFieldType PathToExtended = new SelraNix.ML.QAS.Plugins.webref.PathToExtendedFieldType();

                // Adds one integer extended property, with this tag and the value "1", to the
                // message.
                PathToExtended.PropertyTag = "0x0E07";
                PathToExtended.PropertyType = SelraNix.ML.QAS.Plugins.webref.MapiPropertyTypeType.Integer;
                messageFlags.ExtendedFieldURI = PathToExtended;

                messageFlags.Item = "1";

                message.MimeContent = mcontent;
                message.ItemClass = "IPM.Note";
                // XmlSerializer writes IsRead only when IsReadSpecified is true, so both must be
                // set for the message to arrive unread.
                message.IsRead = false;
                message.IsReadSpecified = true;
                message.ExtendedProperty = new SelraNix.ML.QAS.Plugins.webref.ExtendedPropertyType[1];
                message.ExtendedProperty[0] = messageFlags;

                ci.Items.Items = new SelraNix.ML.QAS.Plugins.webref.ItemType[1];
                ci.Items.Items[0] = message;


                // Call the create item method on the binding.
                SelraNix.ML.QAS.Plugins.webref.CreateItemResponseType cIR = m_binding.CreateItem(ci);

                // Only the first response message is checked, and only an Error class counts as
                // failure; a Warning is treated as success.
                if (cIR.ResponseMessages.Items[0].ResponseClass == SelraNix.ML.QAS.Plugins.webref.ResponseClassType.Error)
                {
                    ConsoleTrace("Error:" + cIR.ResponseMessages.Items[0].MessageText);
                    return false;
                }
                ConsoleTrace("MIME file item was saved successfully to folder.");
                return true;
            }
            catch (Exception ex)
            {
                ConsoleTrace("Exception: " + ex.Message);
                return false;
            }
            finally
            {
                if (loFile != null)
                    loFile.Close();
            }
        }


        /// <summary>
        /// Reads a stream to its end, starting with a buffer of initialLength bytes, growing it
        /// when the stream runs longer and trimming it to the bytes actually read.
        /// </summary>
        private byte[] ReadFully(Stream stream, long initialLength)
        {
            ConsoleTrace("ReadFully...");
                    

            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                // Example: a length of 0 or less starts the buffer at 32768 bytes.
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read=0;

            int chunk;
            while ( (chunk = stream.Read(buffer, read, buffer.Length-read)) > 0)
            {
                read += chunk;
                    
                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    // A full buffer may mean the stream ended exactly there, so one byte is
                    // probed. At end of stream the buffer is returned as-is with no copy.
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte==-1)
                    {
                        ConsoleTrace("ReadFully succeeded");
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length*2];
                    // Example: a 100-byte buffer reads a 101st byte, so the buffer doubles to 200,
                    // the probed byte goes to index 100 and read becomes 101.
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read]=(byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }

            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            // Example: a stream of 150 bytes read into the 200-byte buffer returns a 150-byte
            // array.
            Array.Copy(buffer, ret, read);
            ConsoleTrace("ReadFully succeeded");

            return ret;
        }

        private void ConsoleTrace (string message) 
        {
            Trace.WriteLine(message, CATEGORY);
        }

    }
}
