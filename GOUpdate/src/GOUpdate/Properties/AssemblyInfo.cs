using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("GOUpdate")]
[assembly: AssemblyDescription("GroupOffice updater")]
[assembly: AssemblyCompany("GroupOffice")]
[assembly: AssemblyProduct("GOUpdate")]
[assembly: AssemblyCopyright("Copyright © GroupOffice")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("GroupOffice.Tests")]
