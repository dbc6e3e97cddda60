/*
 * Names the axis, X, Y or Z, that a rotation turns about.
 */
namespace RotatePart
{
    public enum RotationDir_e
    {
        xCW,
        yCW,
        zCW
    }
}
