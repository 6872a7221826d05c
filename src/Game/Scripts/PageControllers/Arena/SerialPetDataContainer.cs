// A pet handed to a SerialPetDispalyer, with where it comes from.
public class SerialPetDataContainer
{
	public enum ContainerType { TeamateFromOnline }

	public SerialPetSimpleData petData;
	public ContainerType type;

	public SerialPetDataContainer(SerialPetSimpleData petData, ContainerType type)
	{
		this.petData = petData;
		this.type = type;
	}
}
