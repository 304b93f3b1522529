using System;

namespace TournamentAssistant.App.Infrastracture.Interfaces
{
    /// <summary>
    /// What the area distribution forms share, for weight categories and pattern categories alike.
    /// </summary>
    public interface ICategoriesAreaFormViewModel
    {
        bool YearBasedAge { get; set; }

        int TournamentYear { get; set; }

        event EventHandler SelectedItemsChanged;
    }
}
