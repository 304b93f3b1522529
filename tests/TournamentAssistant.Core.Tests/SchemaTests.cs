/*
 * Asserts that, once a TournamentContext is opened, the database exists and matches the model
 * without throwing, and that local tournaments can then be read.
 */
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Services;
using Xunit;

namespace TournamentAssistant.Core.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one at a time, so they share the database without
    /// overlapping.
    /// </summary>
    [Collection("Database")]
    public class SchemaTests
    {
        [Fact]
        public void The_initializer_creates_the_schema_of_an_empty_database()
        {
            using (var context = new TournamentContext())
            {
                Assert.True(context.Database.Exists());
                Assert.True(context.Database.CompatibleWithModel(false));
            }
            Assert.NotNull(TournamentService.GetLocalTournaments());
        }
    }
}
