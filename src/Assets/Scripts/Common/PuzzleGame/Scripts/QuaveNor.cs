// The puzzle core's logger, imported there as Debug; that part logs nothing.
public static class QuaveNor
{
}
