/// <summary>
/// Declares ObjectPoolManager as a plain class, not a MonoBehaviour.
/// </summary>
public class ObjectPoolManager
{
}
