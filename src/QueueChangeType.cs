/// <summary>
/// What happened to an item of a construction queue.
/// </summary>
public enum QueueChangeType
{
    QCT_Added,
    QCT_Removed,
}
