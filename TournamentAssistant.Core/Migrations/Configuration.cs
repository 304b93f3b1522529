/*
 * EF6 migrations configuration for TournamentContext that applies schema changes automatically,
 * including ones that lose data, and seeds nothing.
 */
using System.Data.Entity.Migrations;
using TournamentAssistant.Core.Context;

namespace TournamentAssistant.Core.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<TournamentContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            // With this left false, an automatic migration that would drop data raises an
            // exception instead of running.
            AutomaticMigrationDataLossAllowed = true;
        }

        protected override void Seed(TournamentContext context)
        {           
        }
    }
}
