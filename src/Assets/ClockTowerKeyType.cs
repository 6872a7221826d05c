// The two clock-tower keys an event stage asks for: energy is item 9021004 (key1), materials 9022004 (key2).
public enum ClockTowerKeyType { CHAPTER_ENERGY, CHAPTER_MATERIALS }
