/*
 * Checks the pet pages through host commands: the sorted and filtered list, the detail page, level
 * up, evolution, star up, skills, awakening, item sources and bonds, along with PetComparer on its
 * own. OpenPet goes to the lobby, opens the Team page, picks the summoned or unsummoned list and
 * opens a cell, then returns the screen dump. In this data summoned cell 1 is pet s2 and cell 2 is
 * s1, as the requests they send show. A test that edits init.json must do so before its first
 * Play, because the host starts on first use.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameEngine_Pet;
using Xunit;

namespace Game.Tests
{
    public class PetTests : HostWorld
    {
        const string Team = "UI Root/Camera/Controllers/Team/", List = Team + "PetList(Clone)/", Grid = List + "List/View/Grid/", Detail = Team + "PetDetail(Clone)/";

        /// <summary>
        /// ToLobby runs inside this helper, so any data edit must come before calling it.
        /// </summary>
        string OpenPet(int cell, bool summoned = true)
        {
            ToLobby();
            return Play("click UI Root/Camera/NavBar/BottomBar/Team", "wait 2", "click " + Team + (summoned ? "Summoned" : "NonSummoned"), "wait 2",
                        "click " + Grid + "Cell " + cell, "wait 2", "screen");
        }

        [Fact]
        public void PetListSortsAndFilters()
        {
            ToLobby();
            string screen = Play("click UI Root/Camera/NavBar/BottomBar/Team", "wait 2", "click " + Team + "Summoned", "wait 2", "screen");
            Assert.Contains(Grid + "Cell 0/Level: 5", screen);
            Assert.Contains(Grid + "Cell 2/Level: 12", screen);
            const string Popup = List + "SortFilter(Clone)/Board/";
            // Sorting by ATK with the Water filter keeps two pets, the level 12 one first, and
            // filters out the third.
            screen = Play("click UI Root/Camera/NavBar/TitleBar/sortBtn", "wait 1", "click " + Popup + "Controller/ATK", "click " + Popup + "Controller/Water",
                          "click " + Popup + "OK", "wait 1", "screen");
            Assert.Contains(Grid + "Cell 0/Level: 12", screen);
            Assert.Contains(Grid + "Cell 1/Level: 5", screen);
            Assert.DoesNotContain(Grid + "Cell 2/", screen);
        }

        [Fact]
        public void PetComparerFallsToTheNextKeyOnATie()
        {
            List<CharacterBaseInfo_v2> pets = new List<CharacterBaseInfo_v2>();
            foreach (string id in new[] { "3", "1", "2" })
                pets.Add(new PetSerializedData_v2 { pet_id = id, defaultStar = id == "1" ? 1 : 2 });
            // Pet "1" has star 1 and the others have 2, so it sorts last on ranking; the tie
            // between "3" and "2" falls through to pet id, which puts 2 before 3.
            pets.Sort(new PetComparer(new List<SummonedPetFilterPopup.SortingEnum> { SummonedPetFilterPopup.SortingEnum.CharacterRanking, SummonedPetFilterPopup.SortingEnum.PetID }));
            Assert.Equal(new[] { "2", "3", "1" }, pets.Select(p => p.pet_id));
        }

        [Fact]
        public void DetailShowsStatsSkillsStoryAndLockedBonds()
        {
            string screen = OpenPet(2);
            Assert.Contains(Detail + "Bottom/Info/atk: 299", screen);
            Assert.Contains(Detail + "Bottom/Info/hp: 749", screen);
            Assert.Contains(Detail + "Bottom/PvE/desc: Deals 120% fire damage to every enemy.", screen);
            Assert.Contains(Detail + "Bottom/PvP/name: Fire Wall", screen);
            // Closing the story panel removes it from the dump; reopening it shows the text with
            // its line break printed as \n.
            Assert.DoesNotContain(Detail + "Story/", Play("click " + Detail + "StoryButton", "wait 1", "click " + Detail + "Story/Panel/Close", "wait 1", "screen"));
            Assert.Contains(Detail + "Story/Panel/storyText: Annie guards the eastern gate.\\nShe never sleeps.", Play("click " + Detail + "StoryButton", "wait 1", "screen"));
            // Bonds are locked at this rank, so clicking them shows a popup naming rank 20.
            Assert.Contains("PopupAlert(Clone)/Text: [ff0000]Opens at rank 20.[-]", Play("click " + Detail + "Bonds", "wait 0.5", "screen"));
        }

        [Fact]
        public void LevelUpPaysTheExpGapInCoinsAndPreviewsTheNewStats()
        {
            OpenPet(1);
            const string Popup = Detail + "LevelUp(Clone)/Board/";
            Play("click " + Detail + "LevelUp", "wait 1", "click " + Popup + "Confirm", "wait 1");
            // Confirming before any Add sends no level_up request.
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/pet/level_up"));
            string preview = Play("click " + Popup + "Add", "click " + Popup + "Add", "screen");
            // Two Adds give 1700 exp paid as 1700 coins, which takes the pet to level 10 with 4500
            // total exp and ATK 281.
            Assert.Contains(Popup + "Cost: [FFFFFFFF]1700[-]", preview);
            Assert.Contains(Popup + "ATK/lb_current_ability: [00FFFFFF]281[-]", preview);
            string screen = Play("click " + Popup + "Confirm", "wait 2", "screen");
            Assert.Contains("api/pet/level_up coins_used=1700&exp_add=1700&pet_serial_id=s2&target_level=10&total_exp=4500", Requests());
            Assert.Contains(Detail + "Bottom/Info/levelCur: 10", screen);
            Assert.Contains(Detail + "Bottom/Info/atk: 281", screen);
            // After going back, the pet's list cell also shows level 10.
            Assert.Contains(Grid + "Cell 1/Level: 10", Play("click " + Popup + "Close", "wait 1", "click UI Root/Camera/NavBar/BackButton", "wait 2", "screen"));
        }

        [Fact]
        public void EvolutionSpendsTheMaterialsAndShowsTheGain()
        {
            OpenPet(2);
            const string Popup = Detail + "Evolve(Clone)/Board/";
            // The material count goes from 3 held against 2 needed to 1 after evolving, so 2 were
            // spent.
            Assert.Contains(Popup + "Material0/Count: [AEFF00FF]3[-]/2", Play("click " + Detail + "Evolve", "wait 1", "screen"));
            string screen = Play("click " + Popup + "Confirm", "wait 2", "screen");
            Assert.Contains("api/pet/evolution target_pet=s1", Requests());
            // ATK was 299 on the detail page; adding the 14 gained gives 313.
            Assert.Contains(Detail + "EvolveDone(Clone)/Board/ATK: [F3D140]313[-][B0FF00](+14)[-]", screen);
            Assert.Contains(Popup + "Material0/Count: [FF2B00FF]1[-]/2", screen);
        }

        [Fact]
        public void EvolutionWaitsForTheLevelItNeeds()
        {
            OpenPet(1);
            // The pet in cell 1 is below the Lv.10 it needs, so Confirm sends no evolution
            // request.
            string screen = Play("click " + Detail + "Evolve", "wait 1", "click " + Detail + "Evolve(Clone)/Board/Confirm", "wait 0.5", "screen");
            Assert.Contains(Detail + "Evolve(Clone)/Board/Level: [EB1310]Lv.10[-]", screen);
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/pet/evolution"));
        }

        [Fact]
        public void StarUpShowsTheSkillsNextLevel()
        {
            OpenPet(2);
            string screen = Play("click " + Detail + "StarUp", "wait 3", "screen");
            Assert.Contains("api/pet/star_up pet_serial_id=s1", Requests());
            // After star up the active skill shows level 3 and its 140% text, up from the 120% on
            // the detail page.
            Assert.Contains(Detail + "StarUpDone(Clone)/Board/Content/Active/currentLevelLabel: 3", screen);
            Assert.Contains(Detail + "StarUpDone(Clone)/Board/Content/Active/descriptionLabel: Deals 140% fire damage to every enemy.", screen);
        }

        [Fact]
        public void StarUpWithoutEnoughSpiritShowsWhereToGetIt()
        {
            OpenPet(1);
            string screen = Play("click " + Detail + "StarUp", "wait 1", "screen");
            // Without enough spirit no request goes out, and the Redirect popup with its sources
            // opens instead.
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/pet/star_up"));
            Assert.Contains(Detail + "Redirect(Clone)/Board/Name: Balin", screen);
        }

        [Fact]
        public void SkillDetailShowsEachStarLevel()
        {
            OpenPet(2);
            string screen = Play("click " + Detail + "Bottom/Info/Skills", "wait 1", "screen");
            const string Area = Detail + "SkillDetail(Clone)/Board/Area/";
            Assert.Contains(Area + "Current/skillElement1/m_LabelSkillDescription: Deals 120% fire damage to every enemy.", screen);
            Assert.Contains(Area + "Next/skillElement1/m_LabelSkillDescription: Deals 140% fire damage to every enemy.", screen);
            // Current shows the text for the present star level and Next shows the following
            // level's text along with its cooldown.
            Assert.Contains(Area + "Next/skillElement1/skillCDLabel: 5", screen);
        }

        [Fact]
        public void AwakenRerollsAPassiveAndPotentialChecksTheStones()
        {
            OpenPet(2);
            string potential = Play("click " + Detail + "Evolve/Potential", "wait 1", "screen");
            Assert.Contains(Detail + "Potential/Board/Stones: 0", potential);
            // The player holds 0 stones, while replacing the whole set needs 8.
            Assert.Contains(Detail + "Potential/Board/Skills/Solid/lb_replaceWhole: [FF0000FF]8[-]", potential);
            const string Panel = Detail + "Awaken(Clone)/";
            string screen = Play("click " + Detail + "Evolve/Awaken", "wait 1", "screen");
            Assert.Contains(Panel + "Cell0/Name: [ff3600]天賦: Ember Heart[-]", screen);
            // Cell 0 holds the talent passive and has no Refresh button; cell 1 has one, and
            // rerolling it sends skill_index=1 and shows the new name.
            Assert.DoesNotContain(Panel + "Cell0/Refresh", screen);
            screen = Play("click " + Panel + "Cell1/Refresh", "wait 1", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2", "screen");
            Assert.Contains("api/pet/get_random_passive_skill pet_serial_id=s1&skill_index=1", Requests());
            Assert.Contains(Panel + "Cell1/Name: [f39700]覺醒: Quick Step[-]", screen);
        }

        [Fact]
        public void WhereToGetListsTheSourcesOfAPetToSummonAndEntersItsBattle()
        {
            OpenPet(1, false);
            // Opening GetWay, closing it and then going back leaves no detail page in the dump.
            Assert.DoesNotContain(Detail, Play("click " + Detail + "GetWay", "wait 2", "click " + Detail + "Redirect(Clone)/Board/Close", "wait 1",
                                               "click UI Root/Camera/NavBar/BackButton", "wait 2", "screen"));
            string screen = Play("click " + Grid + "Cell 1", "wait 2", "click " + Detail + "GetWay", "wait 2", "screen");
            Assert.Contains(Requests(), r => r.StartsWith("api/system/get_item_sources"));
            const string Cells = Detail + "Redirect(Clone)/Board/View/Grid/";
            // Sources appear as numbered cells: a battle with its chapter, then a summon entry.
            Assert.Contains(Cells + "0.BATTLE Wolf Den/Battle/Chapter: Forest 1-3", screen);
            Assert.Contains(Cells + "1.Summon /Battle/Name: Summon to get it", screen);
            // Entering the battle goes through battle selection, friend selection and the team
            // editor before the start request is sent.
            Play("click " + Cells + "0.BATTLE Wolf Den", "wait 3", "click " + Detail + "RedirectBattle(Clone)/Board/BattleCell(Clone)/Battle", "wait 3",
                 "click " + Team + "FriendSelection(Clone)/Box/List/Table/Friend_1", "wait 3", "click " + Team + "TeamEditor(Clone)/Frame/Battle", "wait 3");
            Assert.Contains("api/battle/get_battle battle_id=3", Requests());
            // Only the path and the start of the e field are checked, not its value.
            Assert.Contains(Requests(), r => r.StartsWith("api/battle/910/start e="));
            Assert.Contains("UI Root/Camera/GameSystem/UI/battleWave/wave: 1/1", Screen());
        }

        [Fact]
        public void BondsListThePartnersAndWhatEachLevelGives()
        {
            string init = Path.Combine(Data, "init.json");
            // Raises the "lv" entries of 12 in init.json to 20, allowing whitespace after the
            // colon, so the bonds for cell 2's pet are open.
            File.WriteAllText(init, Regex.Replace(File.ReadAllText(init), "\"lv\":\\s*12", "\"lv\":20"));
            OpenPet(2);
            const string Row = Detail + "Bonds(Clone)/Board/View/Pets/1045/";
            string screen = Play("click " + Detail + "Bonds", "wait 1", "screen");
            Assert.Contains(Row + "desc1: 等級逹到5級：技能攻擊提升10%", screen);
            // The first bond level shows a tick.
            Assert.Contains(Row + "bonus1: tick", screen);
            screen = Play("click " + Row + "Question", "wait 1", "screen");
            // Question opens the per-level lines, including the line for level 20.
            Assert.Contains(Detail + "Bonds(Clone)/Detail/group/Line(Clone)/Desc: 等級逹到20級：技能攻擊提升20%", screen);
        }
    }
}
