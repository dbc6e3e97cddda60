/*
 * Value type holding four integer settings: two delays, a frequency and a flip limit.
 */
namespace RotatePart
{
    public struct AdContentSettings
    {
        public int mainAdInitDelay;
        public int mainAdFrequency;
        public int linkButtonInitDelay;
        public int flipLimit;
    }
}
