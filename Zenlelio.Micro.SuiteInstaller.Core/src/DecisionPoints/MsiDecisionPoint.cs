/*
 * Checks an MSI product identified by the upgrade code in Key, through the IMsiEngine from
 * ServiceLocator. The product must be installed, and its installed version is then handed to the
 * inherited Compare. Exceptions and an invalid point both give false.
 */
using System;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    public class MsiDecisionPoint : DecisionPoint, IDecisionPoint
    {
        public const string Name = nameof(MsiDecisionPoint);

        private readonly String? propertyName;

        public MsiDecisionPoint(DecisionPointMetadata metadata) : base(metadata)
        {
            propertyName = null;
        }

        public bool IsTrue()
        {
            try
            {
                if (!this.IsValid)
                {
                    return false;
                }

                string? value = null;
                string? info = null;
                var engine = ServiceLocator.GetInstance<IMsiEngine>();
                // A null Key skips every engine query, so value stays null.
                if (this.Key != null)
                {
                    // A product not installed under this upgrade code gives false before any
                    // version lookup.
                    if(!engine.IsInstalledByUpgradeCode(this.Key))
                    {
                        return false;
                    }

                    value = engine.GetInstalledVersionByUpgradeCode(this.Key);
                    info = engine.GetInstalledProductInfoByUpgradeCode(this.Key, propertyName!);
                }

                if (propertyName == null)
                {
                    // With no property name selected, an installed product reporting no version
                    // counts as a match; with a version, Compare decides.
                    return value == null || Compare(value);
                }

                if(propertyName == "ProductVersion")
                {
                    return Compare(value);
                }

                // InstalledProductInfoValue, e.g. ProductName, ProductVersion and many more info
                if (info != null)
                {
                    return Compare(info);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
