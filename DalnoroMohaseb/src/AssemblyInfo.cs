using System.Reflection;

// The version the update check compares the latest published version with.
[assembly: AssemblyVersion("1.0.0.0")]
