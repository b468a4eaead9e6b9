/*
 * Axis selector; X, Y and Z are 0, 1 and 2.
 */
namespace ylands.scripts
{
    public enum Axis
    {
        X, Y, Z
    }
}
