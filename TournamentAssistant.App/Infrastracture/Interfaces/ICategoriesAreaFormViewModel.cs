using System;
using System.Collections;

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

        /// <summary>The selected categories, of the form's own category type.</summary>
        IEnumerable SelectedCategories { get; set; }

        void MoveCategories(IEnumerable categories, IList source, IList target);
    }
}
