using System.Reflection;
using TorroTro.Properties;

[assembly: AssemblyTitle(VersionConstants.ProductName)]
[assembly: AssemblyCompany(VersionConstants.CompanyName)]
[assembly: AssemblyProduct(VersionConstants.ProductName)]
[assembly: AssemblyVersion(VersionConstants.CurrentVersion)]
[assembly: AssemblyFileVersion(VersionConstants.CurrentVersion)]
