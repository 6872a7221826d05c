/*
 * Pet rarity grades numbered 1 (N) to 5 (UR); no member is 0.
 */
namespace GameEngine_Pet
{
	public enum Rarity { N = 1, R = 2, SR = 3, SSR = 4, UR = 5 }
}
