/// <summary>
/// Keeps the Pithulu pet's ID as a string constant.
/// </summary>
public static class PetUtilManager
{
	public const string PET_PITHULU_ID = "9301";
}
