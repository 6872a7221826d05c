// How a stage icon on the chapter map stands for the player: a locked stage is shown disabled, the current one uncleared (the icon's setter knows these three).
public enum StageSelectionStatus { StatusLocked, StatusDisabled = StatusLocked, StatusUnCleared, StatusCurrent = StatusUnCleared, StatusCleared }
