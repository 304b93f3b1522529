/*
 * Copies weight categories between the stored entity and the client model by matching property
 * names through ValueInjecter's InjectFrom.
 */
using Omu.ValueInjecter;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class WeightCategoryConverter
    {
        public static WeightCategory ToClient(WeightCategoryEntity from)
        {
            var to = new WeightCategory();
            // A null entity gives a default-constructed WeightCategory, so ToClient never returns
            // null.
            if (from == null) return to;
            to.InjectFrom(from);
            return to;
        }

        public static WeightCategoryEntity ToServer(WeightCategory from)
        {
            var to = new WeightCategoryEntity();
            to.InjectFrom(from);
            return to;
        }    
    }
}
