namespace Horizon.PathFinding
{
    /// <summary>
    /// Gets the answer to a path request: the path, or null when there is none.
    /// </summary>
    public interface IPathListener
    {
        void OnPathCallback(PathData data);
    }
}
