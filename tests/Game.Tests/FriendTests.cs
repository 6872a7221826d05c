/*
 * Checks the friend pages by playing UI commands: the list and its paid limit, AP gifts, incoming
 * and outgoing requests, search, deletion and helper sorting. Requests() gives the HTTP calls
 * made, each as a path followed by its parameters, and Received() gives the socket events, so each
 * check covers both the drawn screen and what went out. Several tests rewrite JSON files under
 * Data before the screen that loads them, and one sorts FriendSelectionBase cells with
 * FriendComparer directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FriendTests : HostWorld
    {
        const string Page = "UI Root/Camera/Controllers/Friend/", List = Page + "List/", Detail = Page + "FDDetailPanel(Clone)/Board/";

        void Open() { ToLobby(); Play("click UI Root/Camera/NavBar/BottomBar/Friend", "wait 3"); }

        [Fact]
        public void FriendsAreListedAndTheLimitRaisedForGems()
        {
            Open();
            string screen = Screen();
            Assert.Contains(List + "View/Grid/Cell 0/Name: Mira", screen);
            Assert.Contains(List + "View/Grid/Cell 1/Name: Kai", screen);
            Assert.Contains(List + "Limit: 2/30", screen);
            // Raising the limit takes a confirmation; afterwards the cap reads 35 instead of 30
            // while the count stays at 2.
            Play("click " + List + "Raise", "wait 1", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            Assert.Contains("api/user/add_fd_limit", Requests());
            Assert.Contains(List + "Limit: 2/35", Screen());
        }

        [Fact]
        public void APGoesToOneFriendOnceAndToAllOnlyWhereItMay()
        {
            Open();
            // The second SendAP click comes after the screen step, so the dump holds only the
            // first gift's popup, and the disabled button is reported as cannot click.
            string sent = Play("click " + List + "View/Grid/Cell 0/Info/SendAP", "wait 1", "screen", "click " + List + "View/Grid/Cell 0/Info/SendAP");
            Assert.Contains("PopupAlert(Clone)/Text: [08FC1C]Gift sent: 100 coins for you.[-]", sent);
            Assert.Contains("cannot click", sent);
            // Assert.Single with a value requires exactly one request equal to it, so the second
            // click sent nothing.
            Assert.Single(Requests(), "api/user/send_ap fd_user_id=10002");
            Start();
            Open();
            Play("click " + List + "GiveAll", "wait 1");
            // After the restart, the send_ap requests must still be only the one for 10002: Give
            // All adds none for a friend it may not send to.
            Assert.Equal(new[] { "api/user/send_ap fd_user_id=10002" }, Requests().Where(r => r.StartsWith("api/user/send_ap")));
        }

        [Fact]
        public void ARequestIsSeenAndAccepted()
        {
            Open();
            Assert.Contains(Page + "Tabs/Requests/New: new", Screen());
            string screen = Play("click " + Page + "Tabs/Requests", "wait 2", "click " + Page + "Requests/View/Grid/Cell 0", "wait 2", "screen");
            Assert.Contains(Detail + "Name: Rin", screen);
            Assert.Contains(Detail + "Menu/Action(Clone)/Label: Accept request", screen);
            Assert.DoesNotContain("FDDetailPanel", Play("click " + Detail + "Menu/Action(Clone)", "wait 2", "screen"));
            Assert.Contains("api/user/accept-fd-request user_id=10005", Requests());
            Assert.Contains("add_friend {\"user_id\":\"10001\",\"friend_id\":\"10005\"}", this.Received());
        }

        [Fact]
        public void WithTheListFullARequestIsOnlyRejectedOrClosed()
        {
            // Lowering fd_limit from 30 to 2 fills the list with its two friends, so accepting is
            // refused while rejecting and closing still work.
            File.WriteAllText(Path.Combine(Data, "init.json"), File.ReadAllText(Path.Combine(Data, "init.json")).Replace("\"fd_limit\":30", "\"fd_limit\":2"));
            Open();
            Play("click " + Page + "Tabs/Requests", "wait 2", "click " + Page + "Requests/View/Grid/Cell 0", "wait 2");
            Assert.Contains("cannot click", Play("click " + Detail + "Menu/Action(Clone)"));
            // The suffixes #3 and #2 pick other Action(Clone) buttons of the same menu: #3 closes
            // the panel with no request, and #2 rejects.
            Assert.DoesNotContain("FDDetailPanel", Play("click " + Detail + "Menu/Action(Clone)#3", "wait 1", "screen"));
            Play("click " + Page + "Requests/View/Grid/Cell 0", "wait 2", "click " + Detail + "Menu/Action(Clone)#2", "wait 2");
            // Rejecting goes out as cancel-fd-request, and no accept request appears.
            Assert.Equal(new[] { "api/user/cancel-fd-request user_id=10005" }, Requests().Where(r => r.Contains("fd-request ")));
            Assert.DoesNotContain("FDDetailPanel", Screen());
        }

        [Fact]
        public void SearchFindsPlayersAndSuggestsSomeWithoutAName()
        {
            Open();
            const string Found = Page + "Search/View/Grid/Cell 0/Name: ";
            Assert.Contains(Found + "Wanderer", Play("click " + Page + "Tabs/Search", "wait 2", "screen"));
            Assert.Contains(Found + "Tess", Play("type " + Page + "Search/Input Tess", "click " + Page + "Search/Find", "wait 2", "screen"));
            Assert.Contains("api/user/search q=Tess", Requests());
            // An empty user_list makes the next search show no cells at all.
            File.WriteAllText(Path.Combine(Data, "user", "search.json"), "{\"user_list\":[]}");
            Assert.DoesNotContain(Found, Play("type " + Page + "Search/Input Nobody", "click " + Page + "Search/Find", "wait 2", "screen"));
        }

        [Fact]
        public void AFriendRequestIsSentAndCancelled()
        {
            Open();
            Play("click " + Page + "Tabs/Search", "wait 2", "click " + Page + "Search/View/Grid/Cell 0", "wait 2", "click " + Detail + "Menu/GuildAction(Clone)", "wait 2");
            Assert.Contains(Detail + "Menu/Action(Clone)/Label: Cancel request", Screen());
            Play("click " + Detail + "Menu/Action(Clone)", "wait 2");
            Assert.Contains(Detail + "Menu/GuildAction(Clone)/Label: Add friend", Screen());
            // GuildAction(Clone) on this panel sends the friend request, after which Action(Clone)
            // cancels it; both requests go out in that order.
            Assert.Equal(new[] { "api/user/send-fd-request user_id=10003", "api/user/cancel-fd-request user_id=10003" }, Requests().Where(r => r.Contains("fd-request ")));
        }

        [Fact]
        public void ADeletedFriendLeavesTheList()
        {
            Open();
            string list = Path.Combine(Data, "me", "fd-list.json");
            Play("click " + List + "View/Grid/Cell 1", "wait 2");
            string text = File.ReadAllText(list);
            // Drops everything from the comma before user 10004's record and closes the array, so
            // the list reloaded after the removal no longer has that friend. For this to work,
            // 10004 must be the last record.
            File.WriteAllText(list, text.Substring(0, text.IndexOf(",\n {\"user_id\":\"10004\"")) + "]}");
            Play("click " + Detail + "Menu/Action(Clone)", "wait 2");
            Assert.Contains("api/me/remove-fd user_id=10004", Requests());
            Assert.Contains("remove_friend {\"user_id\":\"10001\",\"friend_id\":\"10004\"}", this.Received());
            Assert.DoesNotContain(List + "View/Grid/Cell 1/", Screen());
        }

        [Fact]
        public void FriendOrderFallsToTheNextKeyOnATie()
        {
            List<FriendSelectionBase> friends = new List<FriendSelectionBase>();
            // Each triple is Level, CoopContribution and createTime, and createTime identifies the
            // friend in the asserts.
            foreach (int[] f in new[] { new[] { 20, 5, 3 }, new[] { 30, 1, 2 }, new[] { 20, 9, 1 } })
            {
                FriendSelectionBase cell = new GameObject().AddComponent<FriendSelectionBase>();
                cell.importTeamateData(new TeamateData { Level = f[0], CoopContribution = f[1], createTime = f[2] });
                friends.Add(cell);
            }
            friends.Sort(new FriendComparer(new List<SummonedPetFilterPopup.SortingEnum> { SummonedPetFilterPopup.SortingEnum.Rank, SummonedPetFilterPopup.SortingEnum.BossRaid }));
            // Rank orders by level, highest first, so the level-30 friend (createTime 2) leads.
            // The tie at 20 falls to BossRaid, where contribution 9 (createTime 1) beats 5
            // (createTime 3).
            Assert.Equal(new long[] { 2, 1, 3 }, friends.Select(f => f.teamateData.createTime));
            friends.Sort(new FriendComparer(new List<SummonedPetFilterPopup.SortingEnum> { SummonedPetFilterPopup.SortingEnum.JoinDate }));
            // Join date alone puts the level-30 friend in the middle, since its createTime 2 lies
            // between 1 and 3.
            Assert.Equal(new[] { 20, 30, 20 }, friends.Select(f => f.teamateData.Level));
        }

        [Fact]
        public void HelpersSortByThePickedKey()
        {
            string list = Path.Combine(Data, "battle", "teammate-list.json");
            // With one helper's level raised from 9 to 19 in the teammate data, sorting by Rank
            // must show Wanderer first.
            File.WriteAllText(list, File.ReadAllText(list).Replace("\"lv\": 9,", "\"lv\": 19,"));
            ToLobby();
            const string Ch = "UI Root/Camera/Controllers/Chapter2(Clone)/", Helpers = Ch + "FriendSelection(Clone)/", Sort = Helpers + "FriendSort(Clone)/Board/";
            string screen = Play("click UI Root/Camera/Controllers/Main/Adventure", "wait 3", "click " + Ch + "Stages/Stage1", "wait 3", "click " + Ch + "StageSelectionLayer(Clone)/Container/Battles/battle0/Battle", "wait 3",
                "click UI Root/Camera/NavBar/TitleBar/sortBtn", "wait 1", "click " + Sort + "Controller/Rank", "click " + Sort + "OK", "wait 1", "screen");
            Assert.Contains(Helpers + "Box/List/Table/Friend_0/Name: Wanderer", screen);
        }
    }
}
