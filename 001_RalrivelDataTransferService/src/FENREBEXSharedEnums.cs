/*
 * Declares shared enumerations that label transfer kind, direction, processing stage,
 * transformation step, root XML node and input/output direction; they carry no logic of their own.
 */
namespace Ralrivel.DataTransferService
{
    public enum TransferType
    {
        IMPORT,
        EXPORT
    }

    public enum TransferDirection
    {
        INBOUND,
        OUTBOUND
    }

    public enum TransferProcessStage
    {
        InternalInitiator,
        ExternalInitiator,
        Internal,
        External,
        OutboundFieldProcessor,
        InboundFieldProcessor,
        General,
        None
    }

    public enum TransformationProcessStage
    {
        InternalInitiatorRequest,
        InternalInitiatorResponse,
        ExternalInitiatorRequest,
        ExternalInitiatorResponse,
        InternalRequest,
        InternalResponse,
        ExternalRequest,
        ExternalResponse
    }

    public enum FENREBEXRootXmlNode
    {
        /// <summary>
        /// Numbering starts at 1, so the members run from 1 to 4 and the default value 0 matches no
        /// named member.
        /// </summary>
        INTERNALINITIATOR = 1,
        EXTERNALINITIATOR,
        INBOUNDDATA,
        OUTBOUNDDATA,
    }

    public enum InputOutputDirection { 
        In,
        Out
    }
}
