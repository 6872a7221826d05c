/*
 * Carries a god's level and its active, passive and resonance skill levels as public fields, set
 * once by the constructor.
 */
using UnityEngine;

public class GodSkillActiveData {

    public int godLevel;
    public int activeSkillLevel;
    public int passiveSkillLevel;
    public int resonanceSkillLevel;

    public GodSkillActiveData(int godLevel, int activeSkillLevel, int passiveSkillLevel, int resonanceSkillLevel) {
        this.godLevel = godLevel;
        this.activeSkillLevel = activeSkillLevel;
        this.passiveSkillLevel = passiveSkillLevel;
        this.resonanceSkillLevel = resonanceSkillLevel;
    }
}
