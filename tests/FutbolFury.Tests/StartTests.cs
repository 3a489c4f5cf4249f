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
	}
}
