/*
 * Stores the inputs for an item activation and turns them into a signed activation request through
 * NativeActivationRequestBuilder. The constructor rejects CustomValue locking without a value, and
 * CreateRequest builds the request from the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Licensing.Data.Exceptions;
using Zenlelio.Licensing.Data.TransferObjects;

namespace Zenlelio.Licensing.EnforcementNet.SignedMessages;

internal class ActivationMessage
{
    public ActivationMessage(
        Dictionary<string, int> itemIdsWithQuantity,
        LockingCriterion lockCriterion,
        string customCriterionValue,
        string fnpTrustedStorageRequest
    )
    {
        // CustomValue locking needs a value to lock to, so an empty string fails here, before any
        // request is built.
        if (lockCriterion == LockingCriterion.CustomValue && customCriterionValue == "")
        {
            throw new ZenlelioLicensingException(
                ZenlelioLicensingError.GENERAL_PARAMETER_INVALID,
                new[] { "", "customCriterionValue" }
            );
        }

        _ItemIdsWithQuantity = itemIdsWithQuantity;
        _LockCriterion = lockCriterion;
        _CustomCriterionValue = customCriterionValue;
        _FnpTrustedStorageRequest = fnpTrustedStorageRequest;
    }

    public SignedMessage CreateRequest()
    {
        // Each item becomes an (id, quantity) pair with its quantity cast to uint. The device name
        // is always this machine's name.
        return new NativeActivationRequestBuilder()
            .AddItemIds(_ItemIdsWithQuantity.Select(pair => (pair.Key, (uint)pair.Value)))
            .SetDeviceName(Environment.MachineName)
            .SetFnpRequest(_FnpTrustedStorageRequest)
            .SetLockingCriterion(_LockCriterion, _CustomCriterionValue)
            .Build();
    }

    #region Init

    private readonly Dictionary<string, int> _ItemIdsWithQuantity;
    private readonly LockingCriterion _LockCriterion;
    private readonly string _CustomCriterionValue;
    private readonly string _FnpTrustedStorageRequest;

    #endregion
}
