namespace RenreVia
{
    /// <summary>
    /// A gameplay event that EventManager's visitors and its type's listeners receive.
    /// </summary>
    public interface IEvent
    {
    }
}
