using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Ralrivel.DataTransferService
{
	/// <summary>
	/// this Xml Document defines the Ralrivel Document Format (FPDF) which will
	/// be the transfer medium for all Ralrivel Data Transfers to and from the Connector
	/// </summary>
	public class FENREBEXCoreXmlDocument : XmlDocument
	{
		#region constructors
		/// <summary>
		/// returns an empty fenrebexCoreXmlDocument
		/// </summary>
		public FENREBEXCoreXmlDocument()
		{
		}


		/// <summary>
		/// sets up an empty FENREBEXCoreXmlDocument
		/// </summary>
		/// <param name="penmTransferDirection"></param>
		public FENREBEXCoreXmlDocument(TransferDirection penmTransferDirection)
		{
			// Builds the skeleton FENREBEX / InboundData or OutboundData / Records; RecordsXmlNode
			// depends on Records being the first child of the first child of the root.
			XmlNode mainXmlNode = FENREBEXXmlHelper.CreateXmlDocumentMainXmlNode(this, "FENREBEX", "");
			this.AppendAttribute(mainXmlNode, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

			XmlNode directionXmlNode = FENREBEXXmlHelper.CreateXmlDocumentSubXmlNode(this, mainXmlNode, ((penmTransferDirection == TransferDirection.INBOUND) ? "InboundData" : "OutboundData"), "");
			FENREBEXXmlHelper.CreateXmlDocumentSubXmlNode(this, directionXmlNode, "Records", "");
		}


		/// <summary>
		/// sets up an empty FENREBEXCoreXmlDocument with the given header attributes
		/// </summary>
		/// <param name="penmTransferDirection"></param>
		/// <param name="pstrTransferName"></param>
		/// <param name="pstrExternalIpAddress"></param>
		/// <param name="pdatUTCTimeStamp"></param>
		/// <param name="pstrRalrivelUserId"></param>
		public FENREBEXCoreXmlDocument(TransferDirection penmTransferDirection, string pstrTransferName, string pstrExternalIpAddress = "", DateTime? pdatUTCTimeStamp = null, string pstrRalrivelUserId = "")
		{
			// The root must exist before the header setters below run, because they write
			// attributes on DocumentElement.
			XmlNode mainXmlNode = FENREBEXXmlHelper.CreateXmlDocumentMainXmlNode(this, "FENREBEX", "");
			this.AppendAttribute(mainXmlNode, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

			//sets the header attributes
			this.TransferName = pstrTransferName;

			if (!string.IsNullOrEmpty(pstrExternalIpAddress))
				this.ExternalIpAddress = pstrExternalIpAddress;

			if (pdatUTCTimeStamp.HasValue)
				this.UTCTimeStamp = pdatUTCTimeStamp.Value;

			if (!string.IsNullOrEmpty(pstrRalrivelUserId))
				this.RalrivelUserId = pstrRalrivelUserId;

			// The direction and Records nodes go in after the header attributes, which sit on the
			// root rather than on these nodes.
			XmlNode directionXmlNode = FENREBEXXmlHelper.CreateXmlDocumentSubXmlNode(this, mainXmlNode, ((penmTransferDirection == TransferDirection.INBOUND) ? "InboundData" : "OutboundData"), "");
			FENREBEXXmlHelper.CreateXmlDocumentSubXmlNode(this, directionXmlNode, "Records", "");
		}


		/// <summary>
		/// uses the given FENREBEX XML Document for the entire transfer to the connector
		/// </summary>
		/// <param name="pstrFENREBEXXmlDocument"></param>
		public FENREBEXCoreXmlDocument(string pstrFENREBEXXmlDocument)
		{
			// The xsi namespace attribute is added or overwritten on the loaded root, so a
			// document that was loaded and saved again always carries it.
			this.LoadXml(pstrFENREBEXXmlDocument);
			if (this.DocumentElement != null)
				this.AppendAttribute(this.DocumentElement, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
		}


		/// <summary>
		/// uses the given FENREBEX XML Document for the entire transfer to the connector
		/// </summary>
		/// <param name="pxmlFENREBEXXmlDocument"></param>
		public FENREBEXCoreXmlDocument(XmlDocument pxmlFENREBEXXmlDocument)
		{
			// Copies the source through its InnerXml, so later changes to either document do not
			// affect the other.
			this.LoadXml(pxmlFENREBEXXmlDocument.InnerXml);
			if (this.DocumentElement != null)
				this.AppendAttribute(this.DocumentElement, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
		}
		#endregion

		#region document section accessors
		/// <summary>
		/// returns a reference to the node which contains the records in the current FENREBEX
		/// xml document
		/// </summary>
		public XmlNode RecordsXmlNode
		{
			get
			{
				XmlNode xmlNode = null;

				// Both the root and its first child must exist; otherwise null is returned and
				// callers that use the result directly will throw.
				if ((this.DocumentElement != null) && (this.DocumentElement.FirstChild != null))
				{
					//ensures only one direction type is defined in the document
					if (this.DocumentElement.FirstChild.ChildNodes.Count > 1)
						throw new Exception("FENREBEXCoreXmlDocument.RecordsXmlNode property is not valid for FENREBEX documents containing multiple root nodes");

					//returns the Records XmlNode from inside the direction node
					xmlNode = this.DocumentElement.FirstChild.FirstChild;
				}

				return xmlNode;
			}
		}


		/// <summary>
		/// no longer supported, always throws
		/// </summary>
		public XmlNode InvalidRecordsXmlNode
		{
			get
			{
				throw new Exception("FENREBEXCoreXmlDocument.InvalidRecordsXmlNode is not longer supported by FENREBEX. Existing applications must be updated to not use this API.");
			}
		}
		#endregion

		#region accessors
		/// <summary>
		/// returns a string representation of the entire XML Document in a more readable text format than does
		/// the builtin InnerXml property
		/// </summary>
		/// <returns></returns>
		public string ToXmlString()
		{
			return this.AsNicelyFormattedXmlString();
		}


		/// <summary>
		/// returns the number of record xml nodes in the document
		/// based on the current direction loaded in the document
		/// </summary>
		/// <returns></returns>
		public int RecordXmlNodeCount()
		{
			return this.CountChildXmlNodes("Record");
		}


		/// <summary>
		/// returns the number of Invalid Record xml nodes in the document
		/// based on the current direction loaded in the document
		/// </summary>
		/// <returns></returns>
		public int InvalidRecordXmlNodeCount()
		{
			return this.CountChildXmlNodes("InvalidRecord");
		}


		/// <summary>
		/// returns a count of how many xml nodes of the given name are contained in the FENREBEX Document
		/// </summary>
		/// <returns></returns>
		private int CountChildXmlNodes(string pstrElemmentName)
		{
			// Throws when RecordsXmlNode is null. Only direct children of Records with an exactly
			// matching name are counted.
			return this.RecordsXmlNode.SelectNodes(pstrElemmentName).Count;
		}


		/// <summary>
		/// returns true if there is no record to process in the current FENREBEX document
		/// based on the current direction loaded in the document
		/// </summary>
		/// <returns></returns>
		public bool IsEmpty()
		{
			return (this.RecordXmlNodeCount() == 0);
		}


		/// <summary>
		/// checks for a minimal amount of xml within the document to determine if it a valid FENREBEX xml doc
		/// </summary>
		/// <returns></returns>
		public bool IsValidFPDTSXML()
		{
			if (this.RecordsXmlNode == null)
				return false;

			// The RecordsXmlNode check above ensures DocumentElement and its first child exist
			// before their names are read here.
			if (this.DocumentElement.Name != "FENREBEX")
				return false;

			if (((this.DocumentElement.FirstChild.Name != "InternalInitiatorData") &&
				(this.DocumentElement.FirstChild.Name != "ExternalInitiatorData") &&
				(this.DocumentElement.FirstChild.Name != "InboundData") &&
				(this.DocumentElement.FirstChild.Name != "OutboundData")) ||
				(this.DocumentElement.FirstChild.FirstChild.Name != "Records"))
				return false;

			return true;
		}
		#endregion

		#region accessors based on indexed records
		/// <summary>
		/// returns the XmlNode given its index
		/// </summary>
		/// <param name="pintIndex"></param>
		/// <returns>null if not found</returns>
		public XmlNode GetInvalidRecordXmlNode(int pintIndex)
		{
			return this.GetXmlNodeByName(pintIndex, "InvalidRecord");
		}


		/// <summary>
		/// returns the XmlNode given its index
		/// </summary>
		/// <param name="pintIndex"></param>
		/// <returns>null if not found</returns>
		public FENREBEXRecordXmlNode GetRecordXmlNode(int pintIndex)
		{
			XmlNode objXmlNode = this.GetXmlNodeByName(pintIndex, "Record");

			if (objXmlNode == null)
				return null;

			return new FENREBEXRecordXmlNode(objXmlNode);
		}


		/// <summary>
		/// returns an element in the records node
		/// </summary>
		/// <param name="pintIndex">index is 0 based</param>
		/// <param name="pstrElemmentName"></param>
		/// <returns>null if not found</returns>
		private XmlNode GetXmlNodeByName(int pintIndex, string pstrElemmentName)
		{
			// Converts the 0-based index to an XPath position starting at 1, so index 0 becomes
			// "Record[1]"; an index out of range gives null.
			return this.RecordsXmlNode.SelectSingleNode(pstrElemmentName + "[" + (pintIndex + 1).ToString() + "]");
		}
		#endregion

		#region Binary data accessors
		/// <summary>
		/// returns the FENREBEX binary data text based on the given FENREBEX file
		/// </summary>
		/// <returns></returns>
		public string GetFENREBEXBinaryDataText()
		{
			// Decodes as UTF-8, matching the encoding used by the string overload of
			// SetFENREBEXBinaryData.
			return System.Text.Encoding.UTF8.GetString(this.GetFENREBEXBinaryDataBytes());
		}


		/// <summary>
		/// returns the FENREBEX binary data bytes based on the given FENREBEX file
		/// </summary>
		/// <returns></returns>
		public byte[] GetFENREBEXBinaryDataBytes()
		{
			// Throws when there is no FENREBEXBinaryData or Base64EncodedData element, or when the
			// text is not valid base64; call ContainsFENREBEXBinaryData first.
			return Convert.FromBase64String(this.RecordsXmlNode["FENREBEXBinaryData"]["Base64EncodedData"].InnerText);
		}


		/// <summary>
		/// returns true if the response message contains a FENREBEX binary data file, false if not
		/// </summary>
		/// <returns></returns>
		public bool ContainsFENREBEXBinaryData()
		{
			return (this.RecordsXmlNode["FENREBEXBinaryData"] != null);
		}


		/// <summary>
		/// returns true if the given request/response text contains a FENREBEX binary data element
		/// </summary>
		/// <param name="pstrFENREBEXRequestResponseDataText"></param>
		/// <returns></returns>
		public static bool ContainsFENREBEXBinaryData(string pstrFENREBEXRequestResponseDataText)
		{
			// A plain text test on the raw markup, so a start tag that carries attributes or uses
			// different spacing is not matched.
			return (pstrFENREBEXRequestResponseDataText.Contains("<FENREBEXBinaryData>") && pstrFENREBEXRequestResponseDataText.Contains("</FENREBEXBinaryData>"));
		}


		/// <summary>
		/// returns the FENREBEX binary data fil ename based on the given FENREBEX file
		/// </summary>
		/// <returns></returns>
		public string GetFENREBEXBinaryDataFileName()
		{
			if (!ContainsFENREBEXBinaryData())
				return string.Empty;

			return this.RecordsXmlNode["FENREBEXBinaryData"]["FileName"].InnerText;
		}


		/// <summary>
		/// loads the FENREBEX binary data node with the given data
		/// </summary>
		/// <returns></returns>
		public void SetFENREBEXBinaryData(string pstrFileName, string pstrDataText)
		{
			// UTF-8 encoding keeps every character, and matches GetFENREBEXBinaryDataText.
			this.SetFENREBEXBinaryData(pstrFileName, System.Text.Encoding.UTF8.GetBytes(pstrDataText));
		}


		/// <summary>
		/// loads the FENREBEX binary data node with the given data
		/// </summary>
		/// <returns></returns>
		public void SetFENREBEXBinaryData(string pstrFileName, byte[] parrDataBytes)
		{
			//adds the FENREBEXBinaryData Element
			XmlNode xmlBinaryDataNode = FENREBEXXmlHelper.CreateXmlDocumentSubXmlNode(this, this.RecordsXmlNode, "FENREBEXBinaryData");

			//creates the filename element
			FENREBEXXmlHelper.CreateXmlDocumentChildXmlNode(this, xmlBinaryDataNode, "FileName", pstrFileName);

			//converts the data to binary64 format and appends to the data node
			FENREBEXXmlHelper.CreateXmlDocumentChildXmlNode(this, xmlBinaryDataNode, "Base64EncodedData", Convert.ToBase64String(parrDataBytes), "", false);
		}
		#endregion

		#region accessors
		/// <summary>
		/// deletes a record at the given indexed position
		/// deletes from RecordXmlNodes
		/// </summary>
		/// <param name="pintIndex"></param>
		public void DeleteRecordXmlNode(int pintIndex)
		{
			// The index runs over the Record elements of Records only, as in GetRecordXmlNode.
			this.RecordsXmlNode.RemoveChild(this.GetXmlNodeByName(pintIndex, "Record"));
		}


		/// <summary>
		/// appends a new Record XmlNode to the end of the list of RecordXmlNodes in the 
		/// xmlDocument and returns a reference to it
		/// </summary>
		/// <returns></returns>
		public FENREBEXRecordXmlNode AppendRecordXmlNode()
		{
			return new FENREBEXRecordXmlNode(FENREBEXXmlHelper.CreateXmlDocumentSubXmlNode(this, this.RecordsXmlNode, "Record"));
		}


		/// <summary>
		/// written to be used by the app when an error occurs that will be sent back to the
		/// initiator of this transfer
		/// this method creates and appends to the FENREBEXXmlRecords a new xmlrecord that represents the
		/// next single record transfer containing an error message to be sent back to the user
		/// </summary>
		/// <returns></returns>
		public FENREBEXRecordXmlNode AppendErrorRecord(string pstrErrorMessage)
		{
			FENREBEXRecordXmlNode xmlNewRecordElement = this.AppendRecordXmlNode();
			xmlNewRecordElement.SetValue("Status", "Error");
			xmlNewRecordElement.SetValue("ErrorMessage", pstrErrorMessage);

			return xmlNewRecordElement;
		}


		/// <summary>
		/// tells if any error message is present during a response
		/// </summary>
		/// <returns></returns>
		public bool HasResponseError()
		{
			// The leading // searches the whole document, not just this Records node, so errors in
			// any section or child transfer count.
			return (this.RecordsXmlNode.SelectSingleNode("//Record[ErrorMessage!=''] | //InvalidRecord") != null);
		}


		/// <summary>
		/// returns any collected response message from each of this records in each of the
		/// Record and InValidRecord nodes
		/// </summary>
		/// <returns></returns>
		public string ResponseErrorMessage()
		{
			string strMessage = string.Empty;

			//gets responce errors from records
			int count = this.RecordXmlNodeCount();
			// The count is taken once before the loop; this is fine because the loop only reads
			// and never changes the records.
			for (int i = 0; i < count; i++)
			{
				strMessage += this.GetRecordXmlNode(i).ResponseErrorMessage();
			}

			//gets responce errors from invalid records
			for (int i = 0; i < this.InvalidRecordXmlNodeCount(); i++)
			{
				// The record-level message is followed by a newline, while each field message
				// below is prefixed with one, so a message that already ends in "\n" is followed
				// by a blank line.
				strMessage += (this.GetInvalidRecordXmlNode(i).FirstChild["ErrorMessage"] != null && !string.IsNullOrEmpty(this.GetInvalidRecordXmlNode(i).FirstChild["ErrorMessage"].InnerText)) ? this.GetInvalidRecordXmlNode(i).FirstChild["ErrorMessage"].InnerText + "\n" : string.Empty;

				foreach (XmlNode record in this.GetInvalidRecordXmlNode(i).ChildNodes)
				{
					if (record.Name.Equals("InvalidField"))
					{
						// Field messages come from the direct ErrorMessage children of each
						// InvalidField; empty ones are skipped.
						foreach (XmlNode fieldError in record.ChildNodes)
						{
							if (fieldError.Name.Equals("ErrorMessage") &&
								(fieldError.InnerText.Length > 0))
							{
								if (strMessage.Length > 0)
									strMessage += "\n";

								strMessage += fieldError.InnerText;
							}
						}
					}
				}

			}

			return strMessage;
		}


		/// <summary>
		/// based on the correct enum value returns the correct node for the request Data or error
		/// </summary>
		/// <param name="penmConnectorRequestNode"></param>
		/// <returns></returns>
		public string GetRequestNodeName(FENREBEXRootXmlNode penmConnectorRequestNode)
		{
			string strNodeName = string.Empty;

			// Any value not matched here gives "Request".
			if (penmConnectorRequestNode == FENREBEXRootXmlNode.EXTERNALINITIATOR)
				strNodeName = "ExternalInitiatorData";
			else if (penmConnectorRequestNode == FENREBEXRootXmlNode.INTERNALINITIATOR)
				strNodeName = "InternalInitiatorData";
			else if (penmConnectorRequestNode == FENREBEXRootXmlNode.INBOUNDDATA)
				strNodeName = "InboundData";
			else if (penmConnectorRequestNode == FENREBEXRootXmlNode.OUTBOUNDDATA)
				strNodeName = "OutboundData";
			else
				strNodeName = "Request";

			return strNodeName;
		}


		/// <summary>
		/// Returns the element name for a response section. There is no INTERNALINITIATOR branch,
		/// so that value gives "Response", not "InternalInitiatorData".
		/// </summary>
		public string GetResponseNodeName(FENREBEXRootXmlNode penmConnectorResponseNode)
		{
			string strNodeName = string.Empty;

			if (penmConnectorResponseNode == FENREBEXRootXmlNode.EXTERNALINITIATOR)
				strNodeName = "ExternalInitiatorData";
			else if (penmConnectorResponseNode == FENREBEXRootXmlNode.INBOUNDDATA)
				strNodeName = "InboundData";
			else if (penmConnectorResponseNode == FENREBEXRootXmlNode.OUTBOUNDDATA)
				strNodeName = "OutboundData";
			else
				strNodeName = "Response";

			return strNodeName;
		}


		/// <summary>
		/// Deep-copies the node into this document and appends it to the root, after the direction
		/// section, so it is never the FirstChild that RecordsXmlNode uses. Returns null when the
		/// input is null.
		/// </summary>
		public XmlNode AppendPipelineStageXmlNode(XmlNode pxmlPipelineStageXmlNode)
		{
			XmlNode xmlNode = null;

			if (pxmlPipelineStageXmlNode != null)
			{
				xmlNode = this.ImportNode(pxmlPipelineStageXmlNode, true);

				if (xmlNode != null)
				{
					this.DocumentElement.AppendChild(xmlNode);
				}
			}

			return xmlNode;
		}


		/// <summary>
		/// used to add a new xmlattribute to a FENREBEXXml xmlnode
		/// </summary>
		/// <param name="pxmlXmlNode"></param>
		/// <param name="pstrAttributeName"></param>
		/// <param name="pstrAttributeValue"></param>
		public void AppendAttribute(XmlNode pxmlXmlNode, string pstrAttributeName, string pstrAttributeValue)
		{
			// Creates the attribute or overwrites an existing value, so it can be used both to set
			// and to update.
			XmlAttribute xmlAttribute;

			//creates/updates the attribute
			if (pxmlXmlNode.Attributes[pstrAttributeName] == null)
			{
				xmlAttribute = this.CreateAttribute(pstrAttributeName);

				xmlAttribute.Value = pstrAttributeValue;
				pxmlXmlNode.Attributes.Append(xmlAttribute);
			}
			else
			{
				xmlAttribute = pxmlXmlNode.Attributes[pstrAttributeName];
				xmlAttribute.Value = pstrAttributeValue;
			}
		}


		/// <summary>
		/// used to get a xml attribute value from a FENREBEXXml xmlnode
		/// </summary>
		/// <param name="pxmlXmlNode"></param>
		/// <param name="pstrAttributeName"></param>
		/// <returns></returns>
		public string GetAttributeValue(XmlNode pxmlXmlNode, string pstrAttributeName)
		{
			return this.GetAttributeValue(pxmlXmlNode, pstrAttributeName, string.Empty);
		}


		/// <summary>
		/// used to get a xml attribute value from a FENREBEXXml xmlnode
		/// </summary>
		/// <param name="pxmlXmlNode"></param>
		/// <param name="pstrAttributeName"></param>
		/// <returns></returns>
		public string GetAttributeValue(XmlNode pxmlXmlNode, string pstrAttributeName, string pstrDefaultValue)
		{
			return ((pxmlXmlNode == null) || (pxmlXmlNode.Attributes[pstrAttributeName] == null)) ? pstrDefaultValue : pxmlXmlNode.Attributes[pstrAttributeName].Value;
		}


		/// <summary>
		/// True only when the attribute is present and not empty. The default value parameter is
		/// not used.
		/// </summary>
		public bool AttributeExists(XmlNode pxmlXmlNode, string pstrAttributeName, string pstrDefaultValue)
		{
			return ((pxmlXmlNode == null) || (pxmlXmlNode.Attributes[pstrAttributeName] == null)) ? false : !string.IsNullOrEmpty(pxmlXmlNode.Attributes[pstrAttributeName].Value);
		}


		/// <summary>
		/// used to remove the attribute from a FENREBEXXml xmlnode
		/// </summary>
		/// <param name="pxmlXmlNode"></param>
		/// <param name="pstrAttributeName"></param>
		/// <returns></returns>
		public void RemoveAttribute(XmlNode pxmlXmlNode, string pstrAttributeName, string pstrDefaultValue)
		{
			// Does nothing when the attribute is not present. The default value parameter is not
			// used.
			pxmlXmlNode.Attributes.RemoveNamedItem(pstrAttributeName);
		}
		#endregion

		#region header attributes
		public DateTime? UTCTimeStamp
		{
			get
			{
				string strValue = this.GetAttributeValue(this.DocumentElement, "UTCTimeStamp");
				// Convert.ToDateTime uses the current culture and returns a Local or Unspecified
				// kind, so the value is not marked as UTC even though it was stored as UTC.
				return (!string.IsNullOrEmpty(strValue)) ? Convert.ToDateTime(strValue) : (DateTime?)null;
			}

			set
			{
				// Setting null leaves any existing attribute unchanged instead of removing it.
				if (value.HasValue)
					this.AppendAttribute(this.DocumentElement, "UTCTimeStamp", FENREBEXRecordXmlNode.FormatFENREBEXDateTime(value.Value.ToUniversalTime()));
			}
		}


		public string RalrivelUserId
		{
			get { return this.GetAttributeValue(this.DocumentElement, "RalrivelUserId"); }
			set { this.AppendAttribute(this.DocumentElement, "RalrivelUserId", value); }
		}


		public string TransferName
		{
			get { return this.GetAttributeValue(this.DocumentElement, "TransferName"); }
			set { this.AppendAttribute(this.DocumentElement, "TransferName", value); }
		}


		public string ExternalIpAddress
		{
			get { return this.GetAttributeValue(this.DocumentElement, "ExternalIpAddress"); }
			set { this.AppendAttribute(this.DocumentElement, "ExternalIpAddress", value); }
		}
		#endregion

		#region response attributes
		public string AdditionalInfo
		{
			get { return this.GetAttributeValue(this.DocumentElement, "AdditionalInfo"); }
			set { this.AppendAttribute(this.DocumentElement, "AdditionalInfo", value); }
		}
		#endregion

		#region mutlipage attributes
		public int Sequence
		{
			get 
			{						
				int sequence;				
				// A missing attribute or one that is not an integer gives -1.
				return Int32.TryParse(this.GetAttributeValue(this.DocumentElement, "Sequence", "-1"), out sequence) ? sequence : -1;
			}
			set { this.AppendAttribute(this.DocumentElement, "Sequence", value.ToString()); }
		}


		public string ClientID
		{
			get { return this.GetAttributeValue(this.DocumentElement, "ClientID"); }
			set { this.AppendAttribute(this.DocumentElement, "ClientID", value); }
		}


		/// <summary>
		/// This is used when paging is in affect and we have determined to not send back records that need processing
		/// The connector will send back more records to process and set this attribute to true
		/// This needed because an error will get sent back to the initiating system and we don't want this to happen
		/// when the processing finishes correctly.
		/// </summary>
		public bool IgnorePageCountProcessMoreRecords
		{
			get 
			{ 
				if(RecordsXmlNode != null)
				{	 
					 // This attribute is stored on the direction node, the parent of Records, not
					 // on the root like the other header attributes.
					 if(string.IsNullOrEmpty(this.GetAttributeValue(this.RecordsXmlNode.ParentNode, "IgnorePageCountProcessMoreRecords")))
					{
						return false;
					}

					// Convert.ToBoolean accepts only "True" or "False" in any letter case and
					// throws on anything else.
					return Convert.ToBoolean(this.GetAttributeValue(this.RecordsXmlNode.ParentNode, "IgnorePageCountProcessMoreRecords"));
				}
				else
				{
					return false;
				}
			}
			set 
			{ 
				if(RecordsXmlNode != null)
				{
					this.AppendAttribute(this.RecordsXmlNode.ParentNode, "IgnorePageCountProcessMoreRecords", value.ToString()); 
				}
			}
		}

		public bool IsLastPageToProcess
		{
			get
			{						
				// XmlConvert accepts "true", "false", "1" and "0"; the value is lower-cased first
				// so "True" also parses. Anything else throws.
				return (this.DocumentElement != null && !string.IsNullOrEmpty(this.GetAttributeValue(this.DocumentElement, "IsLastPageToProcess"))) 
					? XmlConvert.ToBoolean(this.GetAttributeValue(this.DocumentElement, "IsLastPageToProcess").ToLowerInvariant()) 
					: false;
			}

			set 
			{
				this.AppendAttribute(this.DocumentElement, "IsLastPageToProcess", value? "true" : "false"); 
			}
		}


		public int TotalNumberOfRecords
		{
			get
			{						
				// An empty or missing value gives -1, while non-numeric text throws.
				return (this.DocumentElement != null && !string.IsNullOrEmpty(this.GetAttributeValue(this.DocumentElement, "TotalNumberOfRecords"))) 
					? XmlConvert.ToInt32(this.GetAttributeValue(this.DocumentElement, "TotalNumberOfRecords"))				
					: -1;
			}
			set { this.AppendAttribute(this.DocumentElement, "TotalNumberOfRecords", value.ToString()); }
		}
		#endregion

		public static string GZipCompress(string pstrUncompressedText)
		{
			byte[] orgData = Encoding.UTF8.GetBytes(pstrUncompressedText);
			string compressedString;
			using (MemoryStream outFile = new MemoryStream())
			{
				// The gzip stream has to be disposed before ToArray so the last block and the
				// trailer are written; reading the buffer inside the using would give truncated
				// data.
				using (GZipStream gzip = new GZipStream(outFile, CompressionMode.Compress))
				{
					gzip.Write(orgData, 0, orgData.Length);
				}
				compressedString = Convert.ToBase64String(outFile.ToArray());
			}
			return compressedString;
		}

		public static string GZipDecompress(string pstrCompressedText)
		{
			string uncompressedString;
			// Expects base64 of gzip data, as GZipCompress produces; other input throws.
			byte[] compressedBytes = Convert.FromBase64String(pstrCompressedText);
			using (MemoryStream inFile = new MemoryStream(compressedBytes))
			{
				using (GZipStream gzip = new GZipStream(inFile, CompressionMode.Decompress))
				{
					// StreamReader defaults to UTF-8, matching the encoding used in GZipCompress.
					using (StreamReader gzipReader = new StreamReader(gzip))
					{
						uncompressedString = gzipReader.ReadToEnd();
					}
				}
			}
			return uncompressedString;
		}


		public DateTime? GetUTCTimeStamp()
		{
			string strValue = this.GetAttributeValue(this.DocumentElement, "UTCTimeStamp", string.Empty);
			return (!string.IsNullOrEmpty(strValue)) ? Convert.ToDateTime(strValue) : (DateTime?)null;
		}


		public void SetUTCTimeStamp(DateTime pdatUTCTimeStamp)
		{
			this.AppendAttribute(this.DocumentElement, "UTCTimeStamp", FENREBEXRecordXmlNode.FormatFENREBEXDateTime(pdatUTCTimeStamp.ToUniversalTime()));
		}


		public string GetRalrivelUserId()
		{
			return this.GetAttributeValue(this.DocumentElement, "RalrivelUserId", string.Empty);
		}


		/// <summary>
		/// Sets the RalrivelUserId attribute.
		/// </summary>
		public void SetRalrivelUserId(string pstrRalrivelUserId)
		{
			this.AppendAttribute(this.DocumentElement, "RalrivelUserId", pstrRalrivelUserId);
		}


		public string GetTransferName()
		{
			return this.GetAttributeValue(this.DocumentElement, "TransferName", string.Empty);
		}


		public void SetTransferName(string pstrTransferName)
		{
			this.AppendAttribute(this.DocumentElement, "TransferName", pstrTransferName);
		}


		public string GetExternalIpAddress()
		{
			return this.GetAttributeValue(this.DocumentElement, "ExternalIpAddress", string.Empty);
		}


		public void SetExternalIpAddress(string pstrExternalIpAddress)
		{
			this.AppendAttribute(this.DocumentElement, "ExternalIpAddress", pstrExternalIpAddress);
		}
	}
}
