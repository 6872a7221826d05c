/// <summary>
/// A plain enum of five block modes, numbered 0 to 4.
/// </summary>
public enum BlockAvailableMode { DisplayAll, Connecting, SwapOnly, StackedOnly, TriggeredOnly }
