/*
 * Drives a skill gauge that plays a use-skill effect when its progress is set to zero or below,
 * instead of animating down. The effect attaches a short-lived particle under the cooldown icon,
 * fades the gauge and pulses the bar's scale. The base progress is set to zero only after 0.3
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class PVP_useSkillProgressBar : AnimatedProgressBar
{
    [SerializeField]
    UISprite useSkillGuageSprite;

    [SerializeField]
    UISprite skillCDIcon;

    [SerializeField]
    GameObject useSkillParticle;

    /// <summary>
    /// Once the particle is destroyed after one second, Unity's null check treats it as null again,
    /// so a later use spawns a fresh one.
    /// </summary>
    GameObject useSkillAnimation = null;
    public override void setProgress(float toProgress, float duration = 0)
    {
        if (toProgress <= 0)
        {
            useSkillGuageSprite.alpha = 0;
            StartCoroutine(playUseSkillAnimation());
        }
        else
            base.setProgress(toProgress, duration);
    }

    protected virtual IEnumerator playUseSkillAnimation()
    {
        useSkillGuageSprite.alpha = 0;
        if (useSkillAnimation == null)
        {
            useSkillAnimation = (GameObject)Instantiate(useSkillParticle);
            useSkillAnimation.transform.parent = skillCDIcon.transform;
            useSkillAnimation.transform.localScale = new Vector3(0.1f, 0.1f, 1);
            useSkillAnimation.transform.localPosition = new Vector3(0, 0, 0);
            Utility.ResetRenderOrder(useSkillAnimation, 10, true);

            Destroy(useSkillAnimation.gameObject, 1);
        }
        CommonMethod.faldInOut(useSkillGuageSprite.gameObject, 1, 0.2f);
        CommonMethod.scaleTo(gameObject, new Vector3(1.15f, 1.15f, 1.15f), 0.3f);
        // Scale pulse: 1.15 over 0.3 s, then 0.9 over 0.1 s, then back to 1 over 0.05 s.
        yield return new WaitForSeconds(0.3f);
        base.setProgress(0, 0);
        CommonMethod.scaleTo(gameObject, new Vector3(0.9f, 0.9f, 0.9f), 0.1f);
        CommonMethod.faldInOut(useSkillGuageSprite.gameObject, 0, 0.1f);
        yield return new WaitForSeconds(0.1f);
        CommonMethod.scaleTo(gameObject, Vector3.one, 0.05f);
    }
}
