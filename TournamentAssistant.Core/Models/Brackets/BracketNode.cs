/*
 * A node in a binary tree of matches: Left and Right are child nodes, and LoserParentNodeName
 * holds another node's Name as a string.
 */
namespace TournamentAssistant.Core.Models.Brackets
{
    public class BracketNode
    {
        public string Name { get; set; }
        public int Order { get; set; }
        public int Place { get; set; }
        public int Depth { get; set; }
        public BracketNode Left { get; set; }
        public BracketNode Right { get; set; }
        public string LoserParentNodeName { get; set; }
    }
    
    
}
