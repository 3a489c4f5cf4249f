using System;
using System.IO;
using FutbolFury.Host;
using Xunit;

namespace FutbolFury.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheGameReachesItsTitleScreen()
		{
			TestGame.Start();
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.Contains(cPage.ePage.TITLE_SCREEN, Game.OpenPages());
		}

		[Fact]
		public void AWaitFromTheFirstFramePassesOverNamesNotYetMadeAndReachesTheTitleScreen()
		{
			string data = Path.Combine(Path.GetTempPath(), "ff-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			Environment.SetEnvironmentVariable("UNITY_DATA_PATH", data);
			Environment.SetEnvironmentVariable("FF_SERVER_PORT", "0");
			StringWriter output = new StringWriter();
			Game.Out = output;
			Game.Start();
			Game.Run("wait NoSuchObject|TITLE_SCREEN_MENU 20");
			Assert.Contains("TITLE_SCREEN_MENU after", output.ToString());
		}
	}
}
