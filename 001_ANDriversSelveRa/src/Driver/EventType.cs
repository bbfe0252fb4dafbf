/*
 * Names two event kinds: an insertion and a removal.
 */
namespace AN.Drivers.SelveRa.Driver
{
    public enum EventType
    {
        Insertion,
        Removal
    }
}
