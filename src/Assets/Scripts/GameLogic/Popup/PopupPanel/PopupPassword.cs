/*
 * Keeps a four-digit numeric code in four digit labels, an input field and the password field, and
 * AssignPassword brings all three in step after every change. A code can come from a random draw,
 * typed input, taps on single digits or PlayerPrefs, and Save stores the current code under a
 * fixed key.
 */
using UnityEngine;

public class PopupPassword : MonoBehaviour
{
    const string PPKey = "CoopRoomPass";

    public UIInput passLabel;
    public UILabel passDigit1;
    public UILabel passDigit2;
    public UILabel passDigit3;
    public UILabel passDigit4;

    internal string password = string.Empty;

    public void RandomPassword()
    {
        byte[] bytes = new byte[4];
        new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(bytes);
        // The value modulo 10000 lies between 0 and 9999, and the "0000" format pads it, for
        // example 42 becomes "0042", so Set always gets four characters.
        int value = (int)(System.BitConverter.ToUInt32(bytes, 0) % 10000);
        string pass = value.ToString("0000");
        Set(pass);
    }

    /// <summary>
    /// pass must have at least four characters; only the first four are used.
    /// </summary>
    public void Set(string pass)
    {
        passDigit1.text = pass.Substring(0, 1);
        passDigit2.text = pass.Substring(1, 1);
        passDigit3.text = pass.Substring(2, 1);
        passDigit4.text = pass.Substring(3, 1);
        AssignPassword();
    }

    public bool Load()
    {
        string pass = "";
        pass = PlayerPrefs.GetString(PPKey, "");

        int result = 0;
        // A stored code is used only when it has exactly four characters and parses as an integer;
        // otherwise the labels stay as they were.
        if (pass.Length == 4 && int.TryParse(pass, out result))
        {
            Set(pass);
            return true;
        }
        return false;
    }

    public void Save()
    {
        PlayerPrefs.SetString(PPKey, password);
        PlayerPrefs.Save();
    }

    private void AssignPassword()
    {
        // This local shadows the field, so the field is written through this.
        string password = passDigit1.text + passDigit2.text + passDigit3.text + passDigit4.text;
        passLabel.value = password;
        this.password = password;
    }

    public void OnChange_Password()
    {
        // Input is ignored until four characters are typed, and any characters after the fourth
        // are dropped.
        if (passLabel.value.Length < 4)
            return;
        string pass = passLabel.value.Substring(0, 4);
        Set(pass);
    }

    public void OnClick_Digit1()
    {
        DigitInc(passDigit1);
    }

    public void OnClick_Digit2()
    {
        DigitInc(passDigit2);
    }

    public void OnClick_Digit3()
    {
        DigitInc(passDigit3);
    }

    public void OnClick_Digit4()
    {
        DigitInc(passDigit4);
    }

    private void DigitInc(UILabel digit)
    {
        int num = 0;
        // A digit wraps from 9 back to 0, and a label that doesn't parse is reset to "0".
        if (int.TryParse(digit.text, out num))
        {
            num++;
            if (num > 9)
                num = 0;
        }
        digit.text = num.ToString();
        AssignPassword();
    }
}
