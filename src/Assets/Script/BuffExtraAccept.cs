using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	// the pet also attacks with the blocks of other runes
	public class BuffExtraAccept : StatusLimit
	{
		public List<BlockType> accept = new List<BlockType>();
		public string runeDesc = string.Empty;

		public BuffExtraAccept() { isPositive = true; }

		public void SetAccept(List<BlockType> blocks) { accept = blocks; }

		public override string GetDescription() { return string.Format("可連接{0}", runeDesc); }
	}
}
