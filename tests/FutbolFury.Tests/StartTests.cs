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
			StringWriter output = new StringWriter();
			TestGame.Begin(output: output);
			Game.Run("wait NoSuchObject|TITLE_SCREEN_MENU 20");
			Assert.Contains("TITLE_SCREEN_MENU after", output.ToString());
		}
	}
}
