/// <summary>
/// Kinds of mall package; the new-player package is numbered 1, not 0.
/// </summary>
public enum MallPackageType
{
	NewPlayerPackage = 1
}
