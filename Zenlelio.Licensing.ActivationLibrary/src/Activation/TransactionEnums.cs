using Zenlelio.Licensing.ActivationLibrary.FlexNetCommon;

namespace Zenlelio.Licensing.ActivationLibrary.Activation
{
    /// <summary>
    /// Action types of a composite transaction request and response.
    /// </summary>
    public enum TransactionAction : uint
    {
        Activate = ActivationConstants.FLX_ACT_TRAN_REQ_ACTION_ACTIVATE,
        Return = ActivationConstants.FLX_ACT_TRAN_REQ_ACTION_RETURN,
        Repair = ActivationConstants.FLX_ACT_TRAN_REQ_ACTION_REPAIR
    }

    /// <summary>
    /// Attributes of a request action, and the error message attribute of a response action.
    /// </summary>
    public enum TransactionActionAttribute : uint
    {
        ActivationId = ActivationConstants.FLX_ACT_TRAN_REQ_ACT_RIGHTS_ID_VALUE,
        FulfillmentIdToReturn = ActivationConstants.FLX_ACT_TRAN_REQ_ACT_FULFILLMENT_ID,
        ReturnType = ActivationConstants.FLX_ACT_TRAN_REQ_ACT_REASON,
        ErrorMessage = ActivationConstants.FLX_ACT_TRAN_RSP_ACT_REASON
    }

    /// <summary>
    /// Result of one action in a transaction response.
    /// </summary>
    public enum TransactionResult : uint
    {
        Ok = ActivationConstants.FLX_ACT_TRAN_RSP_ACT_SUCCESS,
        Denied = ActivationConstants.FLX_ACT_TRAN_RSP_ACT_WARN_DENY,
        NotAttempted = ActivationConstants.FLX_ACT_TRAN_RSP_ACT_ERR_NA,
        Skipped = ActivationConstants.FLX_ACT_TRAN_RSP_ACT_ERR_SKIP,
        AlreadyExists = ActivationConstants.FLX_ACT_TRAN_RSP_ACT_ERR_FR_EXISTS,
        DoesNotExist = ActivationConstants.FLX_ACT_TRAN_RSP_ACT_ERR_NO_FR
    }
}
