/*
 * Checks how server data tables are read into objects built straight from JSON: the setting
 * version check, the choice of reward asset id, pet level rows, raid skill text and the new-mail
 * flag.
 */
using System;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
    public class TableParsingTests : TestWorld
    {
        [Fact]
        public void ASettingTableIsReadAgainOnlyWhenItsVersionChanges()
        {
            // Version 3 the first time is stored and reported as changed; the same version again
            // is not, a null version is not, and version 4 is reported and stored.
            Assert.True(APIRequester.checkSettingVersion(ConfigKey.kPetSettingVersion, new JSONData("3")));
            Assert.False(APIRequester.checkSettingVersion(ConfigKey.kPetSettingVersion, new JSONData("3")));
            Assert.False(APIRequester.checkSettingVersion(ConfigKey.kPetSettingVersion, null));
            Assert.True(APIRequester.checkSettingVersion(ConfigKey.kPetSettingVersion, new JSONData("4")));
            Assert.Equal("4", Config.CurrentSetting[ConfigKey.kPetSettingVersion].Value);
        }

        [Fact]
        public void ARewardNamesItsAssetElseItsPetElseItsGod()
        {
            Assert.Equal("7", new RewardData(JSON.Parse("{\"asset_type\":1,\"asset_id\":\"7\",\"pet_id\":\"8\",\"value\":3}")).AssetId);
            // asset_id is preferred, then pet_id, then pet_god_id.
            Assert.Equal("8", new RewardData(JSON.Parse("{\"asset_type\":1,\"pet_id\":\"8\",\"pet_god_id\":\"9\"}")).AssetId);
            RewardData god = new RewardData(JSON.Parse("{\"asset_type\":1,\"pet_god_id\":\"9\",\"value\":2,\"extra_reward\":true}"));
            Assert.Equal(new object[] { "9", 2, true }, new object[] { god.AssetId, god.Value, god.isExtra });
        }

        [Fact]
        public void APetLevelRowNeedsItsLevelStepAndTotalExp()
        {
            Assert.Equal(4500, new PetLevelExpData(JSON.Parse("{\"level\":10,\"next_level_exp\":600,\"accumulate_exp\":4500}")).Accumulate_Exp);
            // A row without accumulate_exp throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new PetLevelExpData(JSON.Parse("{\"level\":10,\"next_level_exp\":600}")));
        }

        [Fact]
        public void RaidSkillTextShowsItsMinutesValueAndElement()
        {
            GuildRaidSkillSetting skill = new GuildRaidSkillSetting(JSON.Parse("{\"buff_id\":\"3\",\"duration\":600,\"value\":30,\"param\":1,\"description\":\"#d min: #p ATK +#v%\"}"));
            // duration 600 is shown as 10 minutes, #p becomes the element text for param 1, and #v
            // becomes the value 30; without those fields the template is returned unchanged.
            Assert.Equal("10 min: 火 ATK +30%", skill.GetDescription());
            Assert.Equal("#d min: #p ATK +#v%", new GuildRaidSkillSetting(JSON.Parse("{\"description\":\"#d min: #p ATK +#v%\"}")).GetDescription());
        }

        [Fact]
        public void AMailIsNewUntilReadOrItsAttachmentIsClaimed()
        {
            MailData Mail() { return new MailData(JSON.Parse("{\"mail_id\":1,\"new_mail\":1,\"has_attachment\":1,\"claimed\":0,\"is_read\":0}")); }
            Assert.True(Mail().NewMailCheck());
            MailData claimed = Mail(), read = Mail(), old = Mail();
            claimed.Claimed = true;
            read.Read = true;
            old.NewMail = false;
            // Being claimed, being read or no longer being flagged new each clears the new state.
            Assert.False(claimed.NewMailCheck() || read.NewMailCheck() || old.NewMailCheck());
        }
    }
}
