/*
 * Shows one pet stat as two fill bars and two labels: the current value and a previewed new value,
 * each as a fraction of a limit. Every setter stores its value and redraws at once. Setting
 * CurrentAbility also resets the preview to the same value, so callers set the limit first, then
 * the current value, then NewAbility.
 */
using UnityEngine;

public class LevelUpAbilityBar : MonoBehaviour {

    [SerializeField]
    private UISprite currentAbilitySprite;
    [SerializeField]
    private UISprite newAbilitySprite;
    [SerializeField]
    private UILabel lb_current_ability;
    [SerializeField]
    private UILabel lb_addition_ability;

    protected int currentAbility;
    public int AbilityLimit
    {
        set { abilityLimit = value;            updateAbilityBar();        }
    }
    
    public int CurrentAbility
    {
        // Resetting newAbility here clears any preview left from an earlier pet, so the bar shows
        // no gain until NewAbility is set again.
        set { currentAbility = value;           newAbility = value;          updateAbilityBar();            }
    }

    protected int newAbility;
    public int NewAbility
    {
        get { return newAbility; }
        set { newAbility = value;           updateAbilityBar();           }
    }

    protected int abilityLimit = 1;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

    }


    /// <summary>
    /// Both fills are value / abilityLimit. For example, current 50 and new 80 with limit 200 give
    /// fills of 0.25 and 0.4, and the labels read the cyan-marked 80 and "+30".
    /// </summary>
    protected void updateAbilityBar()
    {
        lb_current_ability.text = currentAbility.ToString();

        {
            if (newAbility > currentAbility)
            {
                lb_addition_ability.text = "+" + (newAbility - currentAbility) +  "";
                // When there is a gain, the current label shows the new value in colour markup
                // instead of the current value.
                lb_current_ability.text = "[00FFFFFF]" + newAbility + "[-]";
            }
            else
            {
                lb_addition_ability.text = "+0";
            }
        }


        // The 1.0f factor forces float division so the ratio is not cut down to 0 by integer
        // division.
        float abilityRath = (1.0f * currentAbility / abilityLimit);
        currentAbilitySprite.fillAmount = abilityRath;


        abilityRath = (1.0f * newAbility / abilityLimit);
        newAbilitySprite.fillAmount = abilityRath;

    }


    /// <summary>
    /// CurrentAbility already zeroes the preview, and the limit goes back to its default of 1.
    /// </summary>
    public void resetAbilityBar()
    {
        CurrentAbility = 0;
        NewAbility = 0;
        AbilityLimit = 1;
    }



}
