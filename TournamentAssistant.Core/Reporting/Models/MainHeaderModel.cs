namespace TournamentAssistant.Core.Reporting.Models
{
    /// <summary>
    /// Text and logo of the page header; Logo is an ImageEx element or "".
    /// </summary>
    public class MainHeaderModel
    {
        public string City { get; set; }
        public string Address { get; set; }
        public string Date { get; set; }
        public string Title { get; set; }
        public string Logo { get; set; }
    }
}
