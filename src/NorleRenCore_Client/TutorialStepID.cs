// The tutorial steps in the order a new player meets them; Ended once every step is done.
public enum TutorialStepID
{
    Stage1Battle1, DrawPet, TeamEdit, SetRepresent, LeaveSetRepresent, Stage2Battle1, Stage2Battle2, PetDetailLevelUp,
    PetLevelUp, LeavePetLevelUp, Stage3Battle1, Stage3Battle2, RetryOrConfirm, Stage3EliteBattle, Stage4Battle1,
    Stage5Battle1, Stage5Battle2, ReceiveGodPet, GodPetSummon, GodPetAddTeam, LeaveGodPetAddTeam, Stage6Battle1,
    Stage6EliteBattle, PetStarUp, PetStarUpDone, PetQualityUp, Stage10Battle1, Map2Point3Stage2, Stage13Battle1,
    Stage15Battle1, Stage18Battle1, UnlockExplore, ExploreIntro, UnlockKizuna, UnlockPvP, PVPIntro, PVPBattle1,
    UnlockClockTower, StageClockTowerBattle1, DifficultModeIntro, DifficultModeBattleResult, AchievementReard,
    CoopIntro, UnlockGuild, GuildIntro, PurchasePackage1, MenuLock, Ended
}
