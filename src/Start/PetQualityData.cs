/*
 * One enhancement-quality row: base cost, sale value, attribute range, ability addition and
 * required materials.
 */
using System;
using System.Collections.Generic;
using GameEngine_Pet;

/// <summary>
/// Pet quality data.
/// 强化相关信息
/// </summary>
public class PetQualityData
{
    public int Id;
    public int BaseCost;
    public int Sales;
    public int AttributeInitial;
    public int AttributeMaximum;
    public float AbilityAddition;
    public List<PetQualityMaterial> MaterialList = new List<PetQualityMaterial>();

    public PetQualityData Clone()
    {
        var newData = PetDataCopier_v2.Clone(this);
        // The copy gets its own freshly generated material list instead of sharing the source's.
        newData.MaterialList = PetQualityMaterialGenerator.GeneratePetQualityMaterials(newData);
        return newData;
    }

    #region IComparable

    /// <summary>
    /// 自定义比较方法（由大到小）
    /// </summary>
    public int SortByReverseId(PetQualityData lhs, PetQualityData rhs)
    {
        // Larger Ids sort first. Equal Ids return -1, never 0.
        if (lhs.Id < rhs.Id)
            return 1;
        return -1;
    }
    #endregion
}
