/*
 * Selects whether a search term is read as text or as hex.
 */
namespace EmuDisk
{
    public enum FindType
    {
        Text,
        Hex
    }
}
