/// <summary>
/// Returns the damage multiplier for attacker color `from` against target `to`.
/// Config.DamageFactorInc applies along the cycle red→green→yellow→blue→red. Config.DamageFactorDec
/// applies along the reverse cycle, and also to dark against any of the four colors. Any other pair
/// returns 1, including same-color pairs and non-color types. For example, blue against red returns
/// the increased factor.
/// </summary>
public static class BlockFactor
{
    public static bool IsDamageUp(BlockType from, BlockType to)
    {
        if (from == to)
            return false;
        if (from == BlockType.COLOR_RED && to == BlockType.COLOR_GREEN)
            return true;
        if (from == BlockType.COLOR_BLUE && to == BlockType.COLOR_RED)
            return true;
        if (from == BlockType.COLOR_GREEN && to == BlockType.COLOR_YELLOW)
            return true;
        if (from == BlockType.COLOR_YELLOW && to == BlockType.COLOR_BLUE)
            return true;
        return false;
    }

    public static bool IsDamageDown(BlockType from, BlockType to)
    {
        if (from == to)
            return false;
        if (from == BlockType.COLOR_RED && to == BlockType.COLOR_BLUE)
            return true;
        if (from == BlockType.COLOR_BLUE && to == BlockType.COLOR_YELLOW)
            return true;
        if (from == BlockType.COLOR_GREEN && to == BlockType.COLOR_RED)
            return true;
        if (from == BlockType.COLOR_YELLOW && to == BlockType.COLOR_GREEN)
            return true;
        if (from == BlockType.COLOR_DARK && (to == BlockType.COLOR_RED || to == BlockType.COLOR_BLUE || to == BlockType.COLOR_GREEN || to == BlockType.COLOR_YELLOW))
            return true;
        return false;
    }

    public static float DamageFactor(BlockType from, BlockType to)
    {
        if (IsDamageUp(from, to))
            return Config.DamageFactorInc;
        if (IsDamageDown(from, to))
            return Config.DamageFactorDec;
        return 1f;
    }
}
