/*
 * Parses the given mapping file through the inherited Parse, supplying "CharacteristicID" and
 * "CharacteristicName" as the first and second header names the base class works with.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport
{
    internal class CharacteristicNameToIDMapping : MappingBase
    {
        public CharacteristicNameToIDMapping(string mappingFile)
        {
            Parse(mappingFile);
        }

        protected override string HeaderFirst => "CharacteristicID";
        protected override string HeaderSecond => "CharacteristicName";
    }
}
