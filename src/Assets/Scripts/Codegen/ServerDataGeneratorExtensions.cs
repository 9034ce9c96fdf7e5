/*
 * Provides a string extension that uppercases a name's first character for generated code.
 */
using UnityEngine;
namespace ServerData
{
	namespace CodeGenerator
	{
		internal static class ServerDataGeneratorExtensions
		{
			internal static string CamelName( this string name )
			{
				// Needs a non-empty name, since Substring(0, 1) throws on "". Example: "speed"
				// becomes "Speed".
				return name.Substring( 0, 1 ).ToUpper() + name.Substring( 1 );
			}

		}


	}
}
