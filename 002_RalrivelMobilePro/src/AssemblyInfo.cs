using System.Reflection;
using System.Runtime.CompilerServices;

// Information about this assembly is defined by the following attributes.
// Change them to the values specific to your project.

[assembly: AssemblyTitle("Ralrivel.MobilePro")]
[assembly: AssemblyProduct("Ralrivel.MobilePro")]
[assembly: AssemblyDescription("")]                                     // not using
[assembly: AssemblyConfiguration("")]                                   // not using
[assembly: AssemblyCompany("")]                                         // not using
[assembly: AssemblyTrademark("")]                                       // not using
[assembly: AssemblyCulture("")]                                         // not using

// The assembly version has the format "{Major}.{Minor}.{Build}.{Revision}".
// The form "{Major}.{Minor}.*" will automatically update the build and revision,
// and "{Major}.{Minor}.{Build}.*" will update just the revision.

[assembly: AssemblyVersion("1.0.0.0")]

// The tests drive the sync manager and services, which are internal.
[assembly: InternalsVisibleTo("Ralrivel.MobilePro.Tests")]
