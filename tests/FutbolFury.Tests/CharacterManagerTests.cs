using System.Collections.Generic;
using Xunit;

namespace FutbolFury.Tests
{
	public class CharacterManagerTests
	{
		static cCharacterManager Characters { get { return cMasterManager.GetInstance().m_CharacterManager; } }

		static cCharacterManager.cCharacterItem TeamOtherThanRookie()
		{
			foreach (cCharacterManager.cCharacterItem item in Characters.m_Characters)
			{
				if (!item.m_bMascot && item != Characters.m_Characters[0])
				{
					return item;
				}
			}
			return null;
		}

		[Fact]
		public void ACupDealsItsOwnTeamsMadeUpWithOtherTeamsButNeverTheEquippedOne()
		{
			TestGame.Start();
			cTournamentManager.eCup cup = cTournamentManager.eCup.INVITATIONAL_CUP;
			cShuffleBag<cCharacterManager.cCharacterItem> teams = new cShuffleBag<cCharacterManager.cCharacterItem>();
			Characters.GetTeamsForCurrentCup(ref cup, ref teams);

			cCharacterManager.cCharacterItem equipped = Characters.GetEquippedCharacter();
			Assert.Equal(equipped.m_CupType, cup);
			Assert.True(teams.GetElementsCount() >= (int)cTournamentManager.eRound.WON_THE_CUP);
			List<cCharacterManager.cCharacterItem> dealt = new List<cCharacterManager.cCharacterItem>();
			for (int i = teams.GetElementsCount(); i > 0; i--)
			{
				dealt.Add(teams.GetNext());
			}
			Assert.DoesNotContain(equipped, dealt);
			Assert.All(dealt, t => Assert.True(t.m_CupType == cup || !t.m_bMascot));
		}

		[Fact]
		public void OnlyAnOwnedTeamIsEquippedAndOwningOneCountsItUnlocked()
		{
			TestGame.Start();
			cCharacterManager.cCharacterItem team = TeamOtherThanRookie();
			int unlocked = Characters.GetNumUnlockedCharacters();

			Characters.EquipCharacter(team.m_SoomlaID, true);
			Assert.NotSame(team, Characters.GetEquippedCharacter());

			cMasterManager.GetInstance().m_StoreManager.GiveItemForFreeIfNotOwned(team.m_SoomlaID, "test");
			Assert.Equal(unlocked + 1, Characters.GetNumUnlockedCharacters());
			Characters.EquipCharacter(team.m_SoomlaID, true);
			Assert.Same(team, Characters.GetEquippedCharacter());
			Assert.Equal(team.m_SoomlaID, cMasterManager.GetInstance().m_StoreManager.GetEquippedItem("Characters"));
		}
	}
}
