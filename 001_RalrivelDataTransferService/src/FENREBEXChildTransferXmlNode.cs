using System;
using System.Xml;

namespace Ralrivel.DataTransferService
{
	/// <summary>
	/// Wraps one field element of a record that holds a nested transfer; the element is marked with
	/// an indicator attribute so it can be recognised later as a child transfer.
	/// </summary>
	public class FENREBEXChildTransferXmlNode
	{
		private const string cstrIsFENREBEXChildTRansferIndicatorAttributeName = "IsFENREBEXChildTransferXmlNode";
		private XmlNode mxmlChildTransferXmlNode;

		#region accessors
		/// <summary>
		/// the entire xmlNode
		/// </summary>
		public XmlNode ChildTransferXmlNode
		{
			get { return this.mxmlChildTransferXmlNode; }
			private set { this.mxmlChildTransferXmlNode = value; }
		}
		#endregion

		#region construction
		/// <summary>
		/// use this constructor when the calling routine has ownership of the RecordsXmlNode
		/// </summary>
		/// <param name="pxmlFENREBEXRecordXmlNode"></param>
		/// <param name="pstrChildFENREBEXTransferName"></param>
		public FENREBEXChildTransferXmlNode(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode, string pstrChildFENREBEXTransferName)
		{
			//sets the new xmlnode using the passed in xmlnode as the owner
			this.ChildTransferXmlNode = FENREBEXXmlHelper.CreateXmlDocumentSubXmlNode(pxmlFENREBEXRecordXmlNode.XmlNode.OwnerDocument, pxmlFENREBEXRecordXmlNode.XmlNode, pstrChildFENREBEXTransferName);

			//attaches the child transfer attribute
			if (!((XmlElement)this.ChildTransferXmlNode).HasAttribute(cstrIsFENREBEXChildTRansferIndicatorAttributeName))
				((XmlElement)this.ChildTransferXmlNode).SetAttribute(cstrIsFENREBEXChildTRansferIndicatorAttributeName, "true");
		}


		/// <summary>
		/// Wraps an existing element in place and marks it with the indicator attribute; the node
		/// must be an XmlElement or the cast below throws.
		/// </summary>
		public FENREBEXChildTransferXmlNode(XmlNode pxmlXmlNode)
		{
			this.ChildTransferXmlNode = pxmlXmlNode;

			//attaches the child transfer attribute
			if (!((XmlElement)this.ChildTransferXmlNode).HasAttribute(cstrIsFENREBEXChildTRansferIndicatorAttributeName))
				((XmlElement)this.ChildTransferXmlNode).SetAttribute(cstrIsFENREBEXChildTRansferIndicatorAttributeName, "true");
		}


		/// <summary>
		/// checks a given field XmlNode to see if it contains FENREBEX child transfer data
		/// </summary>
		/// <param name="pxmlXmlNode"></param>
		/// <returns></returns>
		public static bool IsFENREBEXChildTransferXmlNode(XmlNode pxmlXmlNode)
		{
			// True when the indicator attribute reads "true" in any letter case, or when the first
			// child element is named Record in any letter case, so an unmarked node holding
			// records still counts as a child transfer.
			return (((XmlElement)pxmlXmlNode).HasAttribute(cstrIsFENREBEXChildTRansferIndicatorAttributeName) && ((XmlElement)pxmlXmlNode).GetAttribute(cstrIsFENREBEXChildTRansferIndicatorAttributeName).Equals("true", StringComparison.InvariantCultureIgnoreCase) ||
				(pxmlXmlNode.ChildNodes.Count > 0 && pxmlXmlNode.FirstChild.Name.Equals("Record", StringComparison.InvariantCultureIgnoreCase)));
		}
		#endregion

		#region child xml node count accessors
		/// <summary>
		/// returns a count of how many RecordXmlNodes are contained in the child transfer
		/// </summary>
		/// <returns></returns>
		public int RecordXmlNodeCount()
		{
			return this.CountChildXmlNodes("Record");
		}


		/// <summary>
		/// returns a count of how many InValidRecordXmlNodes are contained in the child transfer
		/// </summary>
		/// <returns></returns>
		public int InvalidRecordXmlNodeCount()
		{
			return this.CountChildXmlNodes("InvalidRecord");
		}


		/// <summary>
		/// returns a count of how many xml nodes of the given name are contained in the child transfer
		/// </summary>
		/// <returns></returns>
		private int CountChildXmlNodes(string pstrElemmentName)
		{
			int intCounter = 0;

			// Only direct children are counted, and the name match is case sensitive, unlike the
			// Record test in IsFENREBEXChildTransferXmlNode.
			for (int i = 0; i < this.ChildTransferXmlNode.ChildNodes.Count; i++)
			{
				if (this.ChildTransferXmlNode.ChildNodes[i].Name.Equals(pstrElemmentName))
					intCounter++;
			}

			return intCounter;
		}
		#endregion

		#region child xml node indexed record accessors
		/// <summary>
		/// returns an element in the child transfer
		/// </summary>
		/// <param name="pintIndex"></param>
		/// <returns></returns>
		public XmlNode GetInvalidRecordXmlNode(int pintIndex)
		{
			return this.GetXmlNodeByName(pintIndex, "InvalidRecord");
		}


		/// <summary>
		/// returns an element in the child transfer
		/// </summary>
		/// <param name="pintIndex"></param>
		/// <returns></returns>
		public FENREBEXRecordXmlNode GetRecordXmlNode(int pintIndex)
		{
			XmlNode objXmlNode = this.GetXmlNodeByName(pintIndex, "Record");

			if (objXmlNode == null)
				return null;

			return new FENREBEXRecordXmlNode(objXmlNode);
		}
		#endregion

		#region child xml node indexed accessors
		/// <summary>		
		/// returns an element in the child transfer
		/// </summary>
		/// <param name="pintIndex">index is 0 based</param>
		/// <param name="pstrElemmentName"></param>
		/// <returns>null if not found</returns>
		private XmlNode GetXmlNodeByName(int pintIndex, string pstrElemmentName)
		{
			// XPath positions start at 1, so a 0-based index of 2 becomes "Record[3]"; an index
			// past the end gives null, not an exception.
			return this.ChildTransferXmlNode.SelectSingleNode(pstrElemmentName + "[" + (pintIndex + 1).ToString() + "]");
		}
		#endregion

		#region accessors
		/// <summary>
		/// returns true if the child transfer xml node contains no record nodes
		/// </summary>
		/// <returns></returns>
		public bool IsEmpty()
		{
			// Any child node counts, including InvalidRecord elements or text, so this can be
			// false when RecordXmlNodeCount is 0.
			return !this.ChildTransferXmlNode.HasChildNodes;
		}


		/// <summary>
		/// deletes an element in the child transfer
		/// </summary>
		/// <param name="pintIndex"></param>
		public void DeleteRecordXmlNode(int pintIndex)
		{
			// The index runs over Record elements only, so it matches GetRecordXmlNode.
			this.ChildTransferXmlNode.RemoveChild(this.GetXmlNodeByName(pintIndex, "Record"));
		}


		/// <summary>
		/// appends a new Record XmlNode to the end of the list of RecordXmlNodes in the 
		/// xmlDocument and returns a reference to it
		/// </summary>
		/// <returns></returns>
		public FENREBEXRecordXmlNode AppendRecordXmlNode()
		{
			return new FENREBEXRecordXmlNode(FENREBEXXmlHelper.CreateXmlDocumentSubXmlNode(this.ChildTransferXmlNode.OwnerDocument, this.ChildTransferXmlNode, "Record"));
		}


		/// <summary>
		/// returns any collected response message from the child records
		/// </summary>
		/// <returns></returns>
		public string ResponseErrorMessage()
		{
			string strMessage = string.Empty;

			//gets responce errors from records
			for (int i = 0; i < this.RecordXmlNodeCount(); i++)
			{
				// Each record's own messages are appended as they are returned, with no separator
				// added here.
				strMessage += this.GetRecordXmlNode(i).ResponseErrorMessage();
			}

			//gets responce errors from invalid records
			for (int i = 0; i < this.InvalidRecordXmlNodeCount(); i++)
			{
				// Only the ErrorMessage under the first child of each invalid record is read; each
				// non-empty one is followed by a newline.
				strMessage += (this.GetInvalidRecordXmlNode(i).FirstChild["ErrorMessage"] != null && !string.IsNullOrEmpty(this.GetInvalidRecordXmlNode(i).FirstChild["ErrorMessage"].InnerText)) ? this.GetInvalidRecordXmlNode(i).FirstChild["ErrorMessage"].InnerText + "\n" : string.Empty;
			}

			return strMessage;
		}
		#endregion
	}
}
