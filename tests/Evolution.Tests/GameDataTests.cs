/*
 * Checks that the shipped game data loads through the game's own loaders, and that the config
 * downloader picks up a server's newer data. The first test builds the content database and
 * Storage in a fresh folder, then reads known items, units and buildings from it. The second
 * serves a changed copy of the data from a local GameServer. It downloads three times, each in a
 * reset engine: with the server up, with it stopped, and into a fresh device folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Assets.Plugins.Common;
using Evolution.StandIn;
using ServerData;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The shipped game data (Resources/ServerData) loaded by the game's own loaders.</summary>
	public class GameDataTests
	{
		/// <summary>
		/// Each call makes a new folder with a unique name under the system temp path, so tests
		/// that pass the same name never share files.
		/// </summary>
		internal static string TempDir(string name)
		{
			var dir = Path.Combine(Path.GetTempPath(), "evo-" + name + "-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void DataManagerSqliteBuildsTheContentDatabaseAndTheStorageFromIt()
		{
			Engine.Reset();
			var pathes = ModelGame.Pathes;
			var manager = new DataManagerSqlite("ru", pathes.ResourcesPath, TempDir("db"), pathes.AdminUrl);
			try
			{
				manager.Start();
				manager.CreateStableFromResources();
				manager.CreateStorage();
				var storage = manager.Storage;

				var pistol = storage.Items[10];
				Assert.Equal("Pistol", pistol.Title);
				Assert.Equal(Item.TypeE.Weapon, pistol.Type);
				Assert.Equal(100, pistol.Price.Single(x => x.Item1 == storage.Items[1]).Item2);

				var raider = storage.Units[2];
				Assert.Equal("Raider", raider.Title);
				Assert.Same(storage.Items[11], raider.Weapon);

				var mine = storage.Buildings[2];
				Assert.Equal("Metal mine", mine.Title);
				Assert.Same(storage.Items[4], ((Building.Mine)mine.Meta).Resource);
				Assert.NotEmpty(manager.GetMapBytes(100));
			}
			finally
			{
				manager.Dispose();
			}
		}

		[Fact]
		public void DownloaderTakesTheNewestConfigAndFallsBackWhenTheServerIsDown()
		{
			var data = Environment.GetEnvironmentVariable("EVOLUTION_DATA");
			// EVOLUTION_DATA is pointed at a fresh folder, which serves as the device's folder;
			// the finally block restores the old value.
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", TempDir("device"));
			var url = "http://127.0.0.1:" + HostProcess.FreePort() + "/";
			var server = new GameServer(url, ServerCopyWithNewerItems()) { Log = x => { } };
			try
			{
				server.Start();
				Assert.Equal("Pistol Mk2", Download(url).Items[10].Title);
				server.Dispose();
				// With the server stopped, the same device folder still gives the renamed pistol,
				// so the first download must be kept there. A fresh folder at the next line gives
				// the shipped name back.
				Assert.Equal("Pistol Mk2", Download(url).Items[10].Title);
				Environment.SetEnvironmentVariable("EVOLUTION_DATA", TempDir("device"));
				Assert.Equal("Pistol", Download(url).Items[10].Title);
			}
			finally
			{
				server.Dispose();
				Environment.SetEnvironmentVariable("EVOLUTION_DATA", data);
			}
		}

		static Storage Download(string url)
		{
			Engine.Reset();
			var downloader = new GameObject("loader").AddComponent<ServerDataDownloader2>();
			downloader.Pathes = new Assets.Plugins.Pathes(url);
			var done = false;
			downloader.OnLoad = x => done = true;
			downloader.OnError = x => done = true;
			// Steps the engine until either callback sets done, at most 5000 times with a 1 ms
			// sleep each, so the wait is bounded.
			for (var i = 0; i < 5000 && !done; i++)
			{
				Engine.Step();
				Thread.Sleep(1);
			}
			Assert.Null(downloader.ErrorMsg);
			return downloader.Storage;
		}

		/// <summary>A copy of the shipped data for the server, its pistol renamed and its config naming the new items table.</summary>
		internal static string ServerCopyWithNewerItems()
		{
			var source = Path.Combine(UnityEngine.Resources.Root, "ServerData");
			var copy = TempDir("server");
			Directory.CreateDirectory(Path.Combine(copy, "ru"));
			foreach (var file in Directory.GetFiles(Path.Combine(source, "ru")))
				File.Copy(file, Path.Combine(copy, "ru", Path.GetFileName(file)));
			var itemsPath = Path.Combine(copy, "ru", "items.json.bytes");
			var text = Utils.DecodeCompressedToString(File.ReadAllBytes(itemsPath), Utils.SKBAD).Replace("\"Pistol\"", "\"Pistol Mk2\"");
			var packed = new MemoryStream();
			// Disposing the GZipStream writes its last block, so ToArray must run after the using
			// ends.
			using (var gz = new GZipStream(packed, CompressionMode.Compress))
				gz.Write(Encoding.UTF8.GetBytes(text));
			var bytes = packed.ToArray();
			var key = Encoding.UTF8.GetBytes(Utils.SKBAD);
			// XORs the packed bytes with the key's UTF-8 bytes, repeating the key: byte i takes
			// key byte i modulo the key's length.
			for (var i = 0; i < bytes.Length; i++) bytes[i] ^= key[i % key.Length];
			File.WriteAllBytes(itemsPath, bytes);
			var config = JsonNode.Parse(File.ReadAllText(Path.Combine(source, "config_ru.json.txt")));
			// The checksum is taken over the unpacked text as lower-case hex, so the config
			// matches the rewritten items table.
			config["settings"]["templates"]["items"]["md5"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
			File.WriteAllText(Path.Combine(copy, "config_ru.json.txt"), config.ToJsonString());
			return copy;
		}
	}
}
