/*
 * Footer model holding a list of title-and-name sign entries, created empty so callers can add to
 * it directly.
 */
using System.Collections.Generic;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class SecondaryFooterModel
    {
        public List<SignModel> Signs { get; set; }

        public SecondaryFooterModel()
        {
            Signs = new List<SignModel>();
        }
    }
}
