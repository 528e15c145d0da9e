/*
 * Carries the feature list whose request failed, together with the message, code and inner
 * exception copied from the licensing exception raised for it.
 */
using Zenlelio.Licensing.Data.Exceptions;


namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    public class ZenlelioLicensingFeatureListRequestException
        : ZenlelioLicensingEnforcementNetException
    {
        public ZenlelioLicensingFeatureListRequestException(IFeatureList featureList, ZenlelioLicensingException innerException)
            : base(innerException)
        {
            FeatureList = featureList;
        }


        public IFeatureList FeatureList { get; }
    }
}
