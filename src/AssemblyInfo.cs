using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Windows;
using AddinExpress.FuzzyDuplicateFinder.Localization;

[assembly: AssemblyDescription("Ixnenex Fuzzy Duplicate Finder for Microsoft Excel, Add-in Express powered")]
[assembly: AssemblyDelaySign(false)]
[assembly: AssemblyKeyFile("")]

[assembly: AssemblyTitle(strings.ProductNameShort)]
[assembly: AssemblyProduct(strings.ProductNameShort)]
[assembly: AssemblyCompany("Ixnenex Software")]
[assembly: AssemblyCopyright("Copyright © Ixnenex Software 2012-2018")]

[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: NeutralResourcesLanguage("en", UltimateResourceFallbackLocation.MainAssembly)]

[assembly: AssemblyVersion("2018.1.101.3172")]
[assembly: AssemblyFileVersion("2018.1.101.3172")]
[assembly: InternalsVisibleTo("xlFuzzyDuplicateFinder.Tests")]
