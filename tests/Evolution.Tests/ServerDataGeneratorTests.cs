/*
 * Runs the server data generator over template files that sit beside the test binaries, writes its
 * C# output to a new temporary folder, and checks exact lines in the generated StoreGood.cs and
 * Storage.cs by string match.
 */
using System;
using System.IO;
using ServerData.CodeGenerator;
using Xunit;

namespace Evolution.Tests
{
	public class ServerDataGeneratorTests
	{
		[Fact]
		public void GeneratesTableClassesAndTheStorageFromAdminTemplates()
		{
			// The GUID in "N" format gives 32 hex digits without hyphens, so each run writes to a
			// folder of its own.
			var outDir = Path.Combine(Path.GetTempPath(), "evo-generated-" + Guid.NewGuid().ToString("N"));
			var generator = new ServerDataGenerator();
			generator.ProcessDirectory(Path.Combine(AppContext.BaseDirectory, "Data", "ServerDataTemplates"));
			generator.Generate(outDir);

			var storeGood = File.ReadAllText(Path.Combine(outDir, "StoreGood.cs"));
			Assert.Contains("internal Items Item { get{ return Utils.GetFrom( this, Storage.Items, _Item, \"Item\" ); } }", storeGood);
			Assert.Contains("Weapon = 1,", storeGood);
			// a flags field is read from the data and copied, like a select
			Assert.Contains("this.Marks = (MarksE) System.Enum.ToObject(typeof(MarksE), g.GetInt(\"marks\", 0));", storeGood);
			Assert.Contains("this.Marks = other.Marks;", storeGood);
			var storage = File.ReadAllText(Path.Combine(outDir, "Storage.cs"));
			Assert.Contains("internal readonly Dictionary<int,StoreGood> StoreGoods = new Dictionary<int,StoreGood>();", storage);
			Assert.Contains("internal SettingsMain SettingsMain { get{ return _SettingsMain; } }", storage);
			// This line is reached only when every assertion passes, because a failing Assert
			// throws first and leaves the folder behind.
			Directory.Delete(outDir, true);
		}
	}
}
