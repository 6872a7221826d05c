public enum ClockTowerChapterType { EventStage, DailyStage }
