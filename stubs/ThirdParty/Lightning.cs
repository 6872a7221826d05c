// Stands in for Digital Ruby's Thunder and Lightning (LightningBoltScript, LightningBoltParameters): no bolts are drawn; the script keeps the last ones asked for.
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    public class LightningBoltParameters
    {
        public Vector3 Start, End;
        public int Generations;
        public float LifeTime, Delay, ChaosFactor, TrunkWidth, GlowIntensity, GlowWidthMultiplier, Forkedness, FadePercent, GrowthMultiplier;
    }

    public class LightningBoltScript : MonoBehaviour
    {
        public LightningBoltParameters[] LastBolts;
        public void CreateLightningBolts(LightningBoltParameters[] parameters) { LastBolts = parameters; }
    }
}
