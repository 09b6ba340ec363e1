#region Using Directives

using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

#endregion


//
// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
//

[assembly: AssemblyTitle("TransComponent_1_5/OrderEntryClient")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("PeldaTro.com")]
[assembly: AssemblyProduct("TransComponent_1_5/OrderEntryClient")]
[assembly: AssemblyCopyright("Copywrite ™ PeldaTro.com 2006")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("10.0.2.17")]
