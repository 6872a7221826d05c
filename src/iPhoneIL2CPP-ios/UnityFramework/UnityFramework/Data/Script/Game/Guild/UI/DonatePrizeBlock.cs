/*
 * Displays one donation prize: setting Amount writes the number to its label, and AssetType reads
 * and writes the type held by the attached asset icon module.
 */
using UnityEngine;

public class DonatePrizeBlock : MonoBehaviour
{
    [SerializeField]
    protected AssetIconModule m_AssetIcon;
    [SerializeField]
    protected UILabel m_LabAmount;

    private int _amount = 0;

    public int Amount {
        get { return _amount; }
        set {
            _amount = value;

            m_LabAmount.text = _amount.ToString();
        }
    }

    public RewardType AssetType {
        get {
            return m_AssetIcon.AssetType;
        }
        set {
            m_AssetIcon.AssetType = value;
        }
    }
}
