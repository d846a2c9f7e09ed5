namespace PelroVia.Common
{
    /// <summary>
    /// Constants are copied into every assembly that reads them, so rebuild those assemblies after
    /// changing any value.
    /// </summary>
    public class ProductInformation
    {
        public const string Product = "Ixdalin APE - Milestone Integration";
        public const string Description = "";
        public const string ProductVersion = "1.2.0.0";
        public const string Company = "Ixdalin Access Systems GmbH";
        public const string Copyright = "Copyright © Ixdalin Access Systems GmbH 2015";
        public const string Trademark = "";
        public const string Culture = "";
        public const string Configuration = "Release";
    }
}
