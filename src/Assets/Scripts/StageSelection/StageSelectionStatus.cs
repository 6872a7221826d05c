// How a stage icon on the chapter map stands for the player.
public enum StageSelectionStatus { StatusLocked, StatusDisabled, StatusUnCleared, StatusCurrent, StatusCleared }
