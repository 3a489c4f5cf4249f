// Not part of the game: the roster of teams and pitches the LoadingScene's managers hold, and the prefabs the game
// instantiates from them (team player, mascots, helmets, pitch models). The teams and pitches are the store catalogue's
// (PeltaZa); each team's cup follows its league, the mascots play the Invitational Cup.
using System;
using System.Collections.Generic;
using ElneRex.Store;
using UnityEngine;

namespace FutbolFury.Host
{
	public static partial class Scenes
	{
		static readonly string[][] s_Cups =
		{
			new[] { "rookie" },
			new[] { "arsnl", "villa", "evrton", "chels", "lpool", "manu", "manc", "spurs" },
			new[] { "juve", "napoli", "inter", "milan", "roma", "fioren", "lazio", "torino" },
			new[] { "bayern", "dortmu", "wolfsb", "hambur", "schalk", "bayerl", "bmon", "werder" },
			new[] { "atmad", "barca", "madrid", "sevill", "valenc", "villar", "realso", "athbil" },
			new[] { "psg", "marsei", "porto", "benfca", "celtc", "rangrs", "spartk", "zenit", "ajax" },
			null, // INTERNATIONAL_CUP: the national teams, every team not named in another cup
			new[] { "manager", "referee", "steward", "policeman", "fool", "sumo", "death", "streaker", "streakerette", "mummy", "monkey", "clown", "punk", "astronaut" },
		};

		static readonly Color[] s_GroupColours =
		{
			new Color(0.8f, 0.1f, 0.1f), new Color(0.1f, 0.2f, 0.8f), new Color(0.1f, 0.6f, 0.2f),
			new Color(0.95f, 0.85f, 0.1f), new Color(0.95f, 0.95f, 0.95f), new Color(0.1f, 0.1f, 0.1f),
		};

		static string[] s_CharacterClips =
		{
			"character_run", "0.8", "character_intro_catch", "1.0", "character_intro_runkick", "1.5", "character_fall_back", "1.0",
			"character_reset", "0.1", "character_spinleft", "0.5", "character_spinright", "0.5", "character_goalkick", "1.2",
			"character_penalty_kick", "1.2", "character_standing_idle", "1.0", "character_celebration01", "2.0",
			"character_game_won_celebration", "2.0", "character_game_lost_disappointed", "2.0",
			"defender_idle", "1.0", "defender_strafing", "1.0",
		};

		static cTournamentManager.eCup CupOf(string id)
		{
			for (int c = 0; c < s_Cups.Length; c++)
			{
				if (s_Cups[c] != null && Array.IndexOf(s_Cups[c], id.Substring("character_".Length)) >= 0)
				{
					return (cTournamentManager.eCup)c;
				}
			}
			return cTournamentManager.eCup.INTERNATIONAL_CUP;
		}

		static cTeamColours Kit(int group, int second)
		{
			return new cTeamColours
			{
				ColourGroup = (cTeamColours.eColourGroup)group,
				MainColour1 = s_GroupColours[group],
				MainColour2 = s_GroupColours[second],
				Shorts = s_GroupColours[group == 4 ? 5 : 4],
				Skin = new Color(0.96f, 0.8f, 0.69f),
				Hair = new Color(0.3f, 0.2f, 0.1f),
			};
		}

		// the teams in the catalogue's order (the rookie first: the team every player owns)
		static cCharacterManager.cCharacterItem[] Roster()
		{
			GameObject teamPlayer = TeamPlayerPrefab("TeamPlayer");
			GameObject helmet = Prefab("Helmet");
			Add<cCharacterColours>(helmet);
			Mesh(helmet);

			var roster = new List<cCharacterManager.cCharacterItem>();
			foreach (string id in PeltaZa.CHARACTERS_CATEGORY.GoodItemIds)
			{
				int i = roster.Count, group = i % 6;
				cTournamentManager.eCup cup = CupOf(id);
				bool mascot = cup == cTournamentManager.eCup.INVITATIONAL_CUP;
				roster.Add(new cCharacterManager.cCharacterItem
				{
					m_SoomlaID = id,
					m_CharacterPrefab = mascot ? MascotPrefab("Mascot_" + id.Substring("character_".Length)) : teamPlayer,
					m_HelmentPrefab = helmet,
					m_bMascot = mascot,
					m_CharacterSelectMultiplier = 1f,
					m_CupType = cup,
					m_TeamColours = Kit(group, (group + 3) % 6),
					m_AwayTeamColours = Kit((group + 1) % 6, (group + 4) % 6),
				});
			}
			return roster.ToArray();
		}

		// the team player's model: tagged CHARACTER_PREFAB, its first child marks the stamina bar's place
		static GameObject TeamPlayerPrefab(string name)
		{
			GameObject numberTemplate = Prefab("PlayerNumber");
			numberTemplate.tag = "MARKER_NUMBER";
			Mesh(numberTemplate);

			GameObject model = Prefab(name);
			TeamPlayerModel(model, numberTemplate);
			return model;
		}

		static void TeamPlayerModel(GameObject model, GameObject numberTemplate)
		{
			model.tag = "CHARACTER_PREFAB";
			Child(model, "StaminaMarker", new Vector3(0f, 0f, 2.2f));
			Child(model, "BallMarker", new Vector3(0.36f, 0.36f, 0f)).tag = "MARKER_BALL";
			GameObject back = Child(model, "BackNumberMarker", new Vector3(0f, -0.2f, 1.3f));
			Mesh(model);
			Anim(model, s_CharacterClips);
			Add<cCharacterColours>(model);
			Add<cCharacterNumbers>(model, n => { n.m_BackNumberMarker = back.transform; n.m_PlayerNumberTemplate = numberTemplate; });
		}

		static GameObject MascotPrefab(string name)
		{
			GameObject model = Prefab(name);
			model.tag = "CHARACTER_PREFAB";
			Child(model, "StaminaMarker", new Vector3(0f, 0f, 2.4f));
			Child(model, "BallMarker", new Vector3(0.36f, 0.36f, 0f)).tag = "MARKER_BALL";
			GameObject head = Child(model, "Head", new Vector3(0f, 0f, 1.8f));
			Mesh(model);
			Animation anim = Anim(model, s_CharacterClips);
			Add<cObstacleReferences>(model, r => { r.m_Animation = anim; r.m_Head = head; });
			return model;
		}

		static cPitchManager.cPitch[] Pitches()
		{
			var types = new Dictionary<string, cPitchManager.eType>
			{
				{ PeltaZa.PITCH_GRASS_ITEM_ID, cPitchManager.eType.GRASS },
				{ PeltaZa.PITCH_INDOOR_ITEM_ID, cPitchManager.eType.INDOOR },
				{ PeltaZa.PITCH_SNOWY_ITEM_ID, cPitchManager.eType.SNOW },
				{ PeltaZa.PITCH_CIRCLES_ITEM_ID, cPitchManager.eType.CIRCLES },
				{ PeltaZa.PITCH_BEACH_ITEM_ID, cPitchManager.eType.BEACH },
				{ PeltaZa.PITCH_SUNBURNT_ITEM_ID, cPitchManager.eType.SUNBURNT },
				{ PeltaZa.PITCH_DIAGONAL_ITEM_ID, cPitchManager.eType.DIAGONAL },
				{ PeltaZa.PITCH_MUD_ITEM_ID, cPitchManager.eType.MUD },
			};
			var pitches = new List<cPitchManager.cPitch>();
			foreach (string id in PeltaZa.PITCHES_CATEGORY.GoodItemIds)
			{
				GameObject model = Prefab("Pitch_" + id);
				Mesh(model, Mat("Pitch_Select"));
				pitches.Add(new cPitchManager.cPitch
				{
					m_SoomlaID = id,
					m_PitchPrefab = model,
					m_PitchSelectMultiplier = 1f,
					m_Type = types[id],
					m_Texture = Tex(id),
					m_ShootingTexture = Tex(id + "_shooting"),
				});
			}
			return pitches.ToArray();
		}
	}
}
