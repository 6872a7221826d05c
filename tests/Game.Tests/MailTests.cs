/*
 * Checks the mailbox through host commands: list order, reading, claiming, deleting, claiming all
 * and the timed poll for new mail. OpenBox opens the box from the lobby that the constructor
 * reached, and Titles reads the mail titles from a screen dump in cell order.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class MailTests : HostWorld
    {
        const string Box = "UI Root/Camera/Controllers/Main/MailBox(Clone)/", Popup = Box + "MailPopup(Clone)/Board/";

        public MailTests() { ToLobby(); }

        /// <summary>
        /// Cell \d matches a single digit, so only cells 0 to 9 are read.
        /// </summary>
        string[] Titles(string screen) { return Regex.Matches(screen, @"Cell \d/Title: (.+)").Select(m => m.Groups[1].Value).ToArray(); }

        string OpenBox() { return Play("click UI Root/Camera/Controllers/Main/Mail", "wait 2", "screen"); }

        [Fact]
        public void MailsToActOnComeFirstThenTheNewest()
        {
            Assert.Equal(new[] { "Maintenance", "Gift", "Sorry", "Welcome" }, Titles(OpenBox()));
        }

        [Fact]
        public void ReadingAMailMarksItRead()
        {
            OpenBox();
            string screen = Play("click " + Box + "List/View/Grid/Cell 0", "wait 2", "screen");
            Assert.Contains(Popup + "Text: Maintenance on Friday.", screen);
            Assert.Contains("api/mail/read_mail mail_id=4", Requests());
            // After it is read, Maintenance (mail 4) falls behind Gift and Sorry but stays ahead
            // of Welcome.
            Assert.Equal(new[] { "Gift", "Sorry", "Maintenance", "Welcome" }, Titles(screen));
        }

        [Fact]
        public void ClaimingAMailThenDeletingIt()
        {
            OpenBox();
            Assert.Contains(Popup + "Rewards/RewardIconPrefab(Clone)/Amount: 500", Play("click " + Box + "List/View/Grid/Cell 1", "wait 2", "screen"));
            string screen = Play("click " + Popup + "Claim", "wait 2", "screen");
            Assert.Contains("api/mail/claim_mail mail_id=2", Requests());
            // The claimed Gift now sits at cell 2, and the ClaimAll button is gone.
            Assert.Contains(Box + "List/View/Grid/Cell 2/Claimed: claimed", screen);
            Assert.DoesNotContain(Box + "ClaimAll", screen);
            Play("click " + Box + "List/View/Grid/Cell 2", "wait 2", "click " + Popup + "Delete", "wait 2");
            Assert.Contains("api/mail/delete_mail mail_id=2", Requests());
            Assert.DoesNotContain("Gift", Titles(Screen()));
        }

        [Fact]
        public void ClaimingAllAddsUpTheRewardsAndLeavesNothingToClaim()
        {
            OpenBox();
            string screen = Play("click " + Box + "ClaimAll", "wait 2", "screen");
            Assert.Contains(Box + "ClaimAllPopup(Clone)/Board/List/View/Grid/Cell 1/Amount: 50", screen);
            Assert.Contains(Box + "List/View/Grid/Cell 1/Claimed: claimed", screen);
            // Play returns what the host printed, so a refused click shows up as "cannot click".
            Assert.Contains("cannot click", Play("click " + Box + "ClaimAll"));
            Assert.Single(Requests(), r => r.StartsWith("api/mail/claim_all_mails"));
        }

        [Fact]
        public void NewMailArrivesByThePollEveryThreeMinutes()
        {
            // 170 seconds is short of the three-minute poll, so get_new_mails has not been sent
            // yet; 15 more seconds, 185 in all, take the clock past it.
            Play("wait 170");
            Assert.DoesNotContain("api/mail/get_new_mails", Requests());
            Assert.Contains("Main/Mail/RedDot: red_dot", Play("wait 15", "screen"));
            Assert.Contains("Weekly gift", Titles(OpenBox()));
            Play("click UI Root/Camera/NavBar/BackButton", "wait 2");
            // Leaving the box sends unnew_mail with mail 5 as the first array item.
            Assert.Contains(Requests(), r => r.StartsWith("api/mail/unnew_mail mail_id[0]=5"));
        }
    }
}
