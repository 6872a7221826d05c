/*
 * Requirement types for bond levels. Each subclass compares one property of a pet against a
 * level's threshold and formats that threshold into a description. CreateFromID maps the Level,
 * Quality and Star IDs to a new instance and returns null for Unknown or any other value. A null
 * pet never passes.
 */
using UnityEngine;
using GameEngine_Pet;

[System.Serializable]
public abstract class KizunaRequire
{
    // [Status - Enum]
    public enum ID
    {
        Unknown,
        Level,
        Quality,
        Star,
    }

    // [Status]
    public abstract ID id { get; }

    // [Method]
    public virtual string GetDesc(int require)
    {
        return string.Empty;
    }

    public virtual bool IsPass(PetSerializedData_v2 pet, int require)
    {
        return false;
    }

    public static KizunaRequire CreateFromID(KizunaRequire.ID id)
    {
        switch(id)
        {
            case ID.Level:      return new RequireLevel();
            case ID.Quality:    return new RequireQuality();
            case ID.Star:       return new RequireStar();
        }

        return null;
    }

    // [Class]
    public class RequireLevel : KizunaRequire
    {
        public override ID id { get { return ID.Level; } }

        /// <summary>
        /// The threshold is inserted into a fixed text; Kizuna.Pair.GetDesc joins this text with
        /// the effect text.
        /// </summary>
        public override string GetDesc(int require)
        {
            return string.Format("等級逹到{0}級", require);
        }

        public override bool IsPass(PetSerializedData_v2 pet, int require)
        {
            return pet != null && pet.currentLv >= require;
        }
    }

    public class RequireQuality : KizunaRequire
    {
        public override ID id { get { return ID.Quality; } }

        public override string GetDesc(int require)
        {
            return string.Format("品質逹到{0}階", require);
        }

        public override bool IsPass(PetSerializedData_v2 pet, int require)
        {
            return pet != null && pet.QualityData.Id >= require;
        }
    }

    public class RequireStar : KizunaRequire
    {
        public override ID id { get { return ID.Star; } }

        public override string GetDesc(int require)
        {
            return string.Format("星階逹到{0}星", require);
        }

        public override bool IsPass(PetSerializedData_v2 pet, int require)
        {
            // The stored star ID is offset by one, so ID 2 passes a requirement of 3 but not 4.
            return pet != null && (pet.starData.ID + 1) >= require;
        }
    }
}
