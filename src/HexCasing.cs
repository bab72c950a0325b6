/*
 * Chooses upper- or lower-case letters for hexadecimal digits.
 */
namespace EmuDisk
{
    public enum HexCasing
    {
        Upper,
        Lower
    }
}
