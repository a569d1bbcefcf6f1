namespace SnapshotBooth
{
    /// <summary>
    /// A layout component that SnapshotBooth can take a picture of.
    /// </summary>
    public interface ISnapshotable
    {
    }
}
