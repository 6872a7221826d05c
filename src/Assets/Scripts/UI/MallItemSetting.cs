/*
 * Holds one mall gem offer read from JSON: its id, price and gem count.
 */
using SimpleJSON;

/// <summary>
/// Mall item object
/// </summary>
public class MallItemSetting
{
    public int id;
    public float price;
    public int gems;

    public MallItemSetting(JSONNode node)
    {
        id = node["id"].AsInt;
        price = node["price"].AsFloat;
        gems = node["gems"].AsInt;
    }
}
