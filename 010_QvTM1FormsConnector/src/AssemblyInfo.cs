using System.Reflection;

// The name of the executable
[assembly: AssemblyTitle("TM1Connect")]
[assembly: AssemblyVersion("4.4.0.0")]
