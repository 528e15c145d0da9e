/*
 * Builds the in-memory tree of one package database. The constructor stores the metadata, loads
 * its resource dictionaries into Resources, and then groups the product metadata by id into
 * ProductDataModel children. Each product is validated, and its packages get prerequisite lists
 * computed only within that product. Afterwards, every package in Products gets an uninstall list
 * computed across all listed products. The product that contains the package
 * "Microscopy.Installer" is held apart as OwnProduct and appears in Products only in expert mode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels
{
    public class PackageDbDataModel : TreeNodeDataModel
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();

        public PackageDbDataModel(PackageDbMetadata metadata, DataProviderMetadata providerMetadata = null)
            : base(providerMetadata)
        {
            // PackageDbMetadata must be assigned before ReadProducts, because each
            // ProductDataModel constructor reads its product entries through this instance's
            // PackageDbMetadata.
            PackageDbMetadata = metadata;
            ReadResources();
            ReadProducts();
        }

        public PackageDbMetadata PackageDbMetadata { get; }

        public override IEnumerable<ITreeNodeDataModel> Children => Products;

        public override IEnumerable<PackageDataModel> AllPackages => Products.SelectMany(p => p.AllPackages);

        public IList<ProductDataModel> Products { get; } = new List<ProductDataModel>();

        public int ProductCount => Products.Count;

        public ResourceDataModel Resources { get; } = new ResourceDataModel();

        /// <summary>
        /// ReadProducts sets this to the last product id whose packages include
        /// "Microscopy.Installer", even when that product fails validation. It stays null if no
        /// product has that package.
        /// </summary>
        public ProductDataModel OwnProduct { get; private set; }

        public override void AddChild(ITreeNodeDataModel child)
        {
            // Children of any other type are ignored without notice.
            if (child is ProductDataModel product)
            {
                Products.Add(product);
            }
        }

        public void RemoveProduct(ProductDataModel product)
        {
            Products.Remove(product);
        }

        /// <summary>
        /// Read products from PackageDB
        /// </summary>
        private void ReadProducts()
        {
            // read all products
            foreach (string productId in PackageDbMetadata.Products.Select(p => p.Id).Distinct())
            {
                // Because ids are made distinct, each ProductDataModel collects every metadata
                // entry sharing its id as separate versions. For example, three entries with id
                // "A" yield one product with three versions.
                ProductDataModel product = new ProductDataModel(this, productId);
                if (product.AllPackages.Any(p => p.Id == "Microscopy.Installer"))
                {
                    OwnProduct = product;

                    // check if data model is valid
                    if (OwnProduct.IsValid())
                    {
                        // The package list is materialized once, so every package's prerequisite
                        // list is built against the same set, which holds only this product's own
                        // packages.
                        var productPackages = OwnProduct.AllPackages.ToList();
                        foreach (PackageDataModel package in productPackages)
                        {
                            package.CreatePrerequisiteList(productPackages);
                        }

                        // The setting is read once, during construction, to decide whether the own
                        // product is listed among Products.
                        if (ServiceLocator.GetInstance<IUserSettings>().ExpertMode)
                        {
                            Products.Add(product);
                        }
                    }
                }
                else
                {
                    // check if data model is valid
                    if (product.IsValid())
                    {
                        // ReadProducts adds only products that passed IsValid; failing ones are
                        // logged and dropped.
                        Products.Add(product);
                        var productPackages = product.AllPackages.ToList();
                        foreach (PackageDataModel package in productPackages)
                        {
                            package.CreatePrerequisiteList(productPackages);
                        }
                    }
                    else
                    {
                        logger.Error("Validation of product model failed! Removing product '" + product.Name + "' from list!");
                    }
                }
            }

            // Create uninstall package lists
            List<PackageDataModel> allPackages = Products.SelectMany(product => product.AllPackages).ToList();
            // This runs after the loop so the uninstall lists see the packages of every product
            // kept in Products. When expert mode is off, the own product's packages are neither
            // part of this list nor given uninstall lists here.
            foreach (PackageDataModel package in allPackages)
            {
                package.CreateUninstallPackagesList(allPackages);
            }
        }

        private void ReadResources()
        {
            foreach (ResourceMetadata resourceMetadata in PackageDbMetadata.Resources)
            {
                Resources.AddResourceDictionary(resourceMetadata);
            }
        }
    }
}
