/*
 * Writes each assembly loaded in the current app domain to the engine console, showing its full
 * name, file location and version, then the full name of every assembly it references, all between
 * begin and end marker lines.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace aldeTor.Helpers
{
    public class AssemblyHelpers
    {
		public static void LogAssemblyNamesAndVersions()
		{
			// get all loaded assemblies
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			int cb = assemblies.GetLength(0);
			Engine.ConsoleWriteLine("--- Begin Assemblies Log ---");
			for (int i = 0; i < cb; i++)
			{
				var assembly = assemblies[i];
				var name = assembly.GetName();

				Engine.ConsoleWriteLine("Assembly: " + assembly.FullName);
				Engine.ConsoleWriteLine("          " + assembly.Location);
				Engine.ConsoleWriteLine("          " + name.Version);

				// References come from the assembly's metadata, so listed assemblies need not be
				// loaded yet.
				var refs = assembly.GetReferencedAssemblies();
				int cb_refs = refs.GetLength(0);
				for (int j = 0; j < cb_refs; j++)
				{
					var ref_assy = refs[j];
					Engine.ConsoleWriteLine("          References: " + ref_assy.FullName);
				}
			}
			Engine.ConsoleWriteLine("--- End Assemblies Log ---");
		}
	}
}
