namespace TournamentAssistant.Core.Helpers
{
    /// <summary>
    /// How BracketsHelper.TraverseNodes walks past a node: Direction is "up" or "down", and a
    /// locked node is not walked again.
    /// </summary>
    public class NodeTraverseOption
    {
        public string Direction { get; set; }
        public bool IsLocked { get; set; }
    }
}
