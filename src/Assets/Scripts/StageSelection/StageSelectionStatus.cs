public enum StageSelectionStatus { StatusLocked, StatusDisabled, StatusCurrent, StatusUnCleared, StatusCleared }
