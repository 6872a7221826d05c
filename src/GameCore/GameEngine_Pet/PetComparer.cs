/*
 * Orders pet and god records by a chain of sort keys. Compare tries the keys in order and returns
 * the first non-zero result, so later keys only break ties. Each static helper handles one key:
 * stat and rank keys sort high to low, while ID, create time and property sort low to high.
 * Serialized pets and gods are told apart through the exact-type properties on the base record,
 * and any other record counts as 0 for stats.
 */
using System;
using System.Collections.Generic;

namespace GameEngine_Pet
{
    public class PetComparer : IComparer<CharacterBaseInfo_v2>
    {
        private List<SummonedPetFilterPopup.SortingEnum> sorts;

        public PetComparer(List<SummonedPetFilterPopup.SortingEnum> sortList)
        {
            // A null or empty key list falls back to sorting by pet ID alone.
            sorts = sortList ?? new List<SummonedPetFilterPopup.SortingEnum>();
            if (sorts.Count <= 0) sorts.Add(SummonedPetFilterPopup.SortingEnum.PetID);
        }

        public int Compare(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            int result = 0;
            // For example, keys [Star, HP] put higher stars first and compare HP only between
            // equal stars; when every key ties the result is 0.
            foreach (SummonedPetFilterPopup.SortingEnum sortEnum in sorts)
            {
                switch (sortEnum)
                {
                    case SummonedPetFilterPopup.SortingEnum.CreateTime:
                        result = CompareCreateTime(x, y);
                        break;

                    case SummonedPetFilterPopup.SortingEnum.Property:
                        result = CompareProperty(x, y);
                        break;

                    case SummonedPetFilterPopup.SortingEnum.HP:
                        result = CompareHP(x, y);
                        break;

                    case SummonedPetFilterPopup.SortingEnum.ATK:
                        result = CompareATK(x, y);
                        break;

                    case SummonedPetFilterPopup.SortingEnum.RHP:
                        result = CompareRHP(x, y);
                        break;

                    case SummonedPetFilterPopup.SortingEnum.Star:
                        result = CompareStar(x, y);
                        break;

                    case SummonedPetFilterPopup.SortingEnum.CharacterRanking:
                        result = CompareRare(x, y);
                        break;

                    case SummonedPetFilterPopup.SortingEnum.Quality:
                        result = CompareQuality(x, y);
                        break;

                    // PetID, and any key without its own case, compares by ID.
                    default:
                        result = CompareID(x, y);
                        break;

                }
                if (result != 0) break;
            }
            return result;
        }

        public static int CompareID(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            // pet_id is a string, so IDs are ordered as text: "10" sorts before "9".
            return x.pet_id.CompareTo(y.pet_id);
        }

        public static int CompareCreateTime(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            // Older records come first.
            return x.create_time.CompareTo(y.create_time);
        }

        public static int CompareProperty(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            // A record with no property counts as ID 0.
            int xProID = (x.PropertyList.Count > 0) ? x.PropertyList[0].ID : 0;
            int yProID = (y.PropertyList.Count > 0) ? y.PropertyList[0].ID : 0;
            int compare = xProID.CompareTo(yProID);
            return compare;
        }

        public static int CompareHP(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            int xValue = 0;
            // Only exact types match: SerialPetData and SerialGodData return null for subclasses,
            // which then compare as 0.
            if (x.SerialPetData != null) xValue = (int)x.SerialPetData.FullHP.Value;
            else if (x.SerialGodData != null) xValue = (int)x.SerialGodData.FullHP;
            int yValue = 0;
            if (y.SerialPetData != null) yValue = (int)y.SerialPetData.FullHP;
            else if (y.SerialGodData != null) yValue = (int)y.SerialGodData.FullHP;
            // The arguments are reversed so that higher full HP sorts first.
            return yValue.CompareTo(xValue);
        }

        public static int CompareATK(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            int xValue = 0;
            if (x.SerialPetData != null) xValue = (int)x.SerialPetData.Attack;
            else if (x.SerialGodData != null) xValue = (int)x.SerialGodData.Attack;
            int yValue = 0;
            if (y.SerialPetData != null) yValue = (int)y.SerialPetData.Attack;
            else if (y.SerialGodData != null) yValue = (int)y.SerialGodData.Attack;
            // The result is negated so higher values come first; the remaining helpers do the
            // same.
            return xValue.CompareTo(yValue) * -1;
        }

        public static int CompareRHP(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            int xValue = 0;
            if (x.SerialPetData != null) xValue = (int)x.SerialPetData.RecoveryHP;
            else if (x.SerialGodData != null) xValue = (int)x.SerialGodData.RecoveryHP;
            int yValue = 0;
            if (y.SerialPetData != null) yValue = (int)y.SerialPetData.RecoveryHP;
            else if (y.SerialGodData != null) yValue = (int)y.SerialGodData.RecoveryHP;
            return xValue.CompareTo(yValue) * -1;

        }

        public static int CompareRare(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            // The rarity rank uses defaultStar, which comes from rarity or default_star in the
            // JSON.
            int xValue = x.defaultStar; 
            int yValue = y.defaultStar;
            return xValue.CompareTo(yValue) * -1;
        }

        public static int CompareStar(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            // Serialized pets compare by their star data ID, and every other record by starSoul.
            int xValue = (x.SerialPetData != null) ? x.SerialPetData.starData.ID : x.starSoul;
            int yValue = (y.SerialPetData != null) ? y.SerialPetData.starData.ID : y.starSoul;
            return xValue.CompareTo(yValue) * -1;
        }

        public static int CompareQuality(CharacterBaseInfo_v2 x, CharacterBaseInfo_v2 y)
        {
            // Quality exists only on serialized pets; gods and base records rank as 0, after any
            // pet with a positive quality ID.
            int xValue = (x.SerialPetData != null) ? x.SerialPetData.QualityData.Id : 0;
            int yValue = (y.SerialPetData != null) ? y.SerialPetData.QualityData.Id : 0;
            int compare = xValue.CompareTo(yValue) * -1;
            return compare;
        }
    }
}
