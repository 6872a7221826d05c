/// <summary>
/// A Pet subtype that adds no members of its own.
/// </summary>
public class GodPet : Pet
{
}
