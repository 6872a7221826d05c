// The clock tower's two tabs: event stages (chapter 998) and daily stages (chapter 997).
public enum ClockTowerChapterType { EventStage, DailyStage }
