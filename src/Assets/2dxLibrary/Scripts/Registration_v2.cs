using System.Text.RegularExpressions;

public static class Registration_v2
{
	// A display name: letters and digits only, not empty.
	public static bool canPass(string name) { return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[^\W_]+$"); }
}
