/// <summary>
/// Screen positions for a character, left first as 0.
/// </summary>
public enum CharacterPos { left, right, center }
