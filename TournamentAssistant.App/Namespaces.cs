// Namespaces that files import but that hold no type yet.

namespace TournamentAssistant.App.Models
{
}

namespace TournamentAssistant.App.ViewModels
{
}

namespace TournamentAssistant.App.Pages.Helpers
{
}
