/*
 * Builds a "pvp" dictionary with GameClient's output helpers, turns the save into text, then
 * parses that text back and reads the nested values with JsonUtils.
 */
using Assets.Plugins.Common;
using Evolution.Client;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The client's save text: written with JsonSaver, read back with JsonUtils, as GameClient.Write/Read do.</summary>
	public class SaveFormatTests
	{
		[Fact]
		public void WhatGameClientWritesReadsBack()
		{
			var save = GameClient.BeginOutput();
			var pvp = save.AddDict("pvp");
			pvp.Add("rating", 42);
			pvp.Add("name", "Ann");
			var text = GameClient.EndOutput(save, true);

			var json = GameClient.GetInput(text);
			var back = JsonUtils.JsonGetHashtableNT("pvp", json);
			Assert.Equal(42, JsonUtils.JsonGetInt("rating", back));
			Assert.Equal("Ann", JsonUtils.JsonGetString("name", back));
			// The save carries an appId that the test never added, so the output helpers put it in
			// themselves.
			Assert.Equal("123", JsonUtils.JsonGetString("appId", json));
		}
	}
}
