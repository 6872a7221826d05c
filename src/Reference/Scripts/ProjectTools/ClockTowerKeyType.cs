public enum ClockTowerKeyType { CHAPTER_MATERIALS, CHAPTER_ENERGY }
