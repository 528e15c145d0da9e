using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    /// <summary>
    /// Packages are equal when their download locations match, whatever their id or version, so two
    /// entries from the same source count as one in sets and Distinct.
    /// </summary>
    public class PackageDataModelComparer : IEqualityComparer<PackageDataModel>
    {
        public bool Equals(PackageDataModel x, PackageDataModel y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x is null || y is null)
            {
                return false;
            }
            // A package whose DownloadData is null is treated like one with a null EffectiveUri,
            // matching GetHashCode below.
            return Equals(x.DownloadData?.EffectiveUri, y.DownloadData?.EffectiveUri);
        }

        public int GetHashCode(PackageDataModel obj)
        {
            // Null DownloadData or EffectiveUri hashes to 0, so all such packages share one
            // bucket.
            return obj.DownloadData?.EffectiveUri is null ? 0 : obj.DownloadData.EffectiveUri.GetHashCode();
        }
    }
}
