/*
 * Checks the list rules without starting the program: the pet and god filters built from filter
 * actions, and the order of raid damage rankings. Every filter test uses the two-pet set from
 * Pets, so each filter's result can be read against which pet sits in the team.
 */
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
using Xunit;

namespace Game.Tests
{
    public class ListRulesTests : TestWorld
    {
        /// <summary>
        /// Builds s1 as a member of the given team and s2 with a team of its own, which lets a
        /// TeamUp filter tell the two apart.
        /// </summary>
        static PetSerializedData_v2[] Pets(PlayerBattleTeam team)
        {
            return new[] { new PetSerializedData_v2 { SerialId = "s1", TeamData = team }, new PetSerializedData_v2 { SerialId = "s2", TeamData = new PlayerBattleTeam() } };
        }

        [Fact]
        public void PetFilterLeavesOutTheAssignedPetAndThePetsOfTheTeam()
        {
            PlayerBattleTeam team = new PlayerBattleTeam();
            PetSerializedData_v2[] pets = Pets(team);
            CharacterFilterAction assigned = new CharacterFilterAction(CharacterFilterAction.FilterMode.AssignedPet, "s2"), teamUp = new CharacterFilterAction(CharacterFilterAction.FilterMode.TeamUp);
            // The AssignedPet filter for "s2" passes s1 and rejects s2 itself; given the team,
            // TeamUp rejects s1 because s1's team is that team.
            Assert.Equal(new[] { true, false }, pets.Select(p => assigned.checkFilter(p)));
            Assert.Equal(new[] { false, true }, pets.Select(p => teamUp.checkFilter(p, team)));
            // Called without a team argument, the TeamUp action lets s1 through.
            Assert.True(teamUp.checkFilter(pets[0]));
        }

        [Fact]
        public void GodListKeepsOnlyWhatEveryFilterLetsThrough()
        {
            PlayerBattleTeam team = new PlayerBattleTeam();
            PetSerializedData_v2[] gods = Pets(team);
            GodListFilter filter = new GodListFilter();
            filter.addFilterAction(new GodFilterAction(GodFilterAction.FilterMode.AssignedPet, 7));
            Assert.True(filter.checkFilteringByPetData(gods[0], team));
            // Once a TeamUp action is added, s1 fails although the AssignedPet action alone passed
            // it, so an item must pass every action.
            filter.addFilterAction(new GodFilterAction(GodFilterAction.FilterMode.TeamUp));
            Assert.Equal(new[] { false, true }, gods.Select(g => filter.checkFilteringByPetData(g, team)));
        }

        [Fact]
        public void RaidDamageRankingPutsTheMostDamageFirst()
        {
            List<GuildBoss_RankingData> ranking = new[] { 400L, 900L, 650L }.Select(d => new GuildBoss_RankingData { TotalDamage = d }).ToList();
            // 400, 900 and 650 sort to 900, 650, 400, with the most damage first.
            ranking.Sort(new GuildBoss_RankingCompare());
            Assert.Equal(new[] { 900L, 650L, 400L }, ranking.Select(r => r.TotalDamage));
        }
    }
}
