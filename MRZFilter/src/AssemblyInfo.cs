using System;
using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Abbyy filter For Ocr PE280")]
[assembly: AssemblyDescription("Abbyy filter For Ocr PE280")]
[assembly: AssemblyProduct("Abbyy filter For Ocr PE280")]
[assembly: System.CLSCompliant(true)]
[assembly: ComVisible(false)]

// Version information for an assembly consists of the following four values:
// 
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
// Specify all the values or you can default the Revision and Build Numbers 
// by using the '*' as shown below:

[assembly: AssemblyVersion("1.0.9754.38079")]
[assembly: AssemblyFileVersion("1.0.9754.38079")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyDefaultAlias("")]
[assembly: AssemblyInformationalVersion("1.0.9754.38079")]
[assembly: AssemblyTrademark("")]
#if (CLS_VER_1)
[assembly: AssemblyCulture("")]
#endif
