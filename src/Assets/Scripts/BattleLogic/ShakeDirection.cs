/// <summary>
/// Which axis a shake may move along: Anywhere, Vertical or Horisonal.
/// </summary>
public enum ShakeDirection { Anywhere, Vertical, Horisonal }
