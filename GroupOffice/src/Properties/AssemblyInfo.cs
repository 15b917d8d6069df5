using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("GroupOffice")]
[assembly: AssemblyDescription("GroupOffice messenger")]
[assembly: AssemblyCompany("GroupOffice")]
[assembly: AssemblyProduct("GroupOffice")]
[assembly: AssemblyCopyright("Copyright © GroupOffice")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("GroupOffice.Tests")]
