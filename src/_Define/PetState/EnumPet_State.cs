/*
 * One status effect on a pet: its type, remaining and maximum turns, value, sending pet, rate
 * (defaulting to 1), target block type, and a flag that starts true.
 */
using GameEngine_Pet.Classes;
using SimpleJSON;

namespace GameEngine_Pet.Classes
{   
    #region 技能
    public class PetSkillStatusEffect
    {
        public PetSkillStatusEffectType EffectType;
        public int TurnsCount;
        public int MaxTurnsCount;
        public int EffectingValue;
        public Pet Sender;

        public float EffectingRate = 1f;

        public int TargetBlockTypeInt = 0;

        public bool IsSetInCurrentRound = true;
    }
    #endregion
}
