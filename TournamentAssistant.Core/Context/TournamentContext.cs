/*
 * Declares the Entity Framework 6 context for the tournament database. Each DbSet exposes one
 * entity table for queries and change tracking. The constructor binds the context to the
 * connection string or name "TAssistantContext" and registers migrations as its initializer.
 * Entities reach the database only through an instance of this context and its SaveChanges.
 */
using System.Data.Entity;
using TournamentAssistant.Core.Entities;

namespace TournamentAssistant.Core.Context
{
    public class TournamentContext : DbContext
    {
        public DbSet<TournamentEntity> Tournaments { get; set; }

        public DbSet<WeightCategoryEntity> WeightCategories { get; set; }

        public DbSet<JudgeTitleEntity> JudgeTitles { get; set; }

        public DbSet<TerminationReasonEntity> TerminationReasons { get; set; }

        public DbSet<TournamentCategoryEntity> TournamentCategories { get; set; }

        public DbSet<TeamEntity> Teams { get; set; }

        public DbSet<SportsmanEntity> Sportsmen { get; set; }

        public DbSet<TournamentSchemaEntity> TournamentSchemas { get; set; }

        public DbSet<TeamRepresentitiveEntity> TeamRepresentitives { get; set; }

        public DbSet<BracketsInfoEntity> BracketsInfo { get; set; }

        public DbSet<TournamentStaffEntity> TournamentStaff { get; set; }

        public DbSet<MemberStatusEntity> MemberStatuses { get; set; }

        public DbSet<StaffStatusEntity> StaffStatuses { get; set; }

        public DbSet<TournamentStructureEntity> TournamentStructures { get; set; }

        public DbSet<PatternSettingsEntity> PatternSettings { get; set; }

        public DbSet<TournamentFormatAssessmentEntity> TournamentFormatAssessments { get; set; }

        public DbSet<SportSettingsEntity> SportSettings { get; set; }

        public DbSet<TournamentPatternCategoryEntity> TournamentPatternCategories { get; set; }

        public DbSet<CompetitionRoundEntity> CompetitionRounds { get; set; }

        public TournamentContext() : base("TAssistantContext")
        {
            // EF keeps one initializer per context type and runs it on first use in the AppDomain.
            // It applies any pending migrations from Migrations.Configuration before the first
            // query or save.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<TournamentContext, Migrations.Configuration>("TAssistantContext"));
        }
    }
}
