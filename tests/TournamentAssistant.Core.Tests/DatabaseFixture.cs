using System.Data.Entity;
using TournamentAssistant.Core.Context;
using Xunit;

namespace TournamentAssistant.Core.Tests
{
    /// <summary>
    /// Starts every database test run from an empty test database, whose schema the context's own
    /// initializer then creates.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            using (var context = new TournamentContext())
            {
                context.Database.Delete();
                context.Database.Initialize(true);
            }
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
