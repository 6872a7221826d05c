// A pet handed to a SerialPetDispalyer, with where it comes from.
public class SerialPetDataContainer
{
	public enum ContainerType { TeamateFromOnline }

	public SerialPetSimpleData data;
	public ContainerType type;

	public SerialPetDataContainer(SerialPetSimpleData data, ContainerType type)
	{
		this.data = data;
		this.type = type;
	}
}
