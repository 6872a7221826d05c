// the Christmas eggs the Pithulu enemies may drop this battle; no more drop once the pool is full
public class XmasEggPool
{
	static XmasEggPool instance;
	public int count;
	public int limit = 10;

	public static XmasEggPool GetInstance() { return instance ?? (instance = new XmasEggPool()); }

	public bool IsFull() { return count >= limit; }
}
