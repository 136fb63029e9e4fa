/*
 * Declares a child-transfer XML node subtype with no members of its own; both constructors just
 * pass their arguments to FENREBEXChildTransferXmlNode.
 */
using System;
using System.Xml;


namespace Ralrivel.DataTransferService
{
	public class FPDSTSChildTransferXmlNode : FENREBEXChildTransferXmlNode
	{
		public FPDSTSChildTransferXmlNode(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode, String pstrChildFENREBEXTransferName)
		:base(pxmlFENREBEXRecordXmlNode, pstrChildFENREBEXTransferName)
		{
		}

		/// <summary>
		/// Wraps an existing XmlNode instead of starting from a parent record node and transfer
		/// name.
		/// </summary>
		public FPDSTSChildTransferXmlNode(XmlNode pxmlXmlNode)
		:base(pxmlXmlNode)
		{
		}
	} //FPDSTSChildTransferXmlNode
} //namespace Ralrivel.DataTransferService
