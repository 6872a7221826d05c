/*
 * Static tables map integer codes to Chinese display names: properties use codes 1 to 6 and clans
 * use codes 1 to 4. Indexing an unlisted code such as 7 throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

//內建屬性映射紀錄
public class PetDataMapping
{
    public static Dictionary<int, string> PetPropertyMapping = new Dictionary<int, string> {
        {1, "火"},
        {2, "水"},
        {3, "風"},
        {4, "雷"},
        {5, "虛無"},
        {6, "全"}
    };

    public static Dictionary<int, string> PetClanMapping = new Dictionary<int, string> {
        {1, "人族"},
        {2, "自然族"},
        {3, "靈族"},
        {4, "機械族"}
    };
}
