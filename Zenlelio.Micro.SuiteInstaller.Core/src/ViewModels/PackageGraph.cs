/*
 * Keeps an ordered package list in which new packages go to the front, so enumeration yields the
 * latest added first. Single adds skip a package whose Id and Version are already present, while
 * merging a graph places its packages ahead and then removes repeats.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class PackageGraph : IEnumerable<PackageDataModel>
    {
        private List<PackageDataModel> packageList = [];

        public PackageGraph()
        { }

        public PackageGraph(PackageDataModel packageDataModel)
        {
            this.packageList.Add(packageDataModel);
        }

        public bool IsEmpty => this.packageList.Count == 0;

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        public IEnumerator<PackageDataModel> GetEnumerator() => this.packageList.GetEnumerator();

        public void Add(PackageDataModel package)
        {
            if (!this.Contains(package))
            {
                packageList.Insert(0, package);
            }
        }

        public void Add(PackageGraph graph)
        {
            var index = 0;
            foreach (var package in graph)
            {
                this.packageList.Insert(index, package);
                index++;
            }

            // Grouping keeps first appearances in order, so incoming packages win: [A, B] merged
            // with [C, B'] gives [C, B', A, B], then [C, B', A] if B and B' share Id, Version and
            // EffectiveUri. Every package needs non-null DownloadData here.
            this.packageList = this.packageList.GroupBy(p => new { p.Id, p.Version, p.DownloadData.EffectiveUri })
                .Select(group => group.First())
                .ToList();
        }

        public bool Contains(PackageDataModel package)
        {
            return this.packageList.Any(p => p.Id == package.Id && p.Version == package.Version);
        }
    }
}
