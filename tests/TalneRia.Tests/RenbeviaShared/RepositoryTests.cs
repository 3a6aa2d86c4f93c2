using LanguageExt;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Renbevia.Shared.Repositories;
using Renbevia.Shared.Validation;
using static LanguageExt.Prelude;

namespace TalneRia.Tests.RenbeviaShared;

/// <summary>
/// The repositories run on the caller's EF Core context; here a small one over in-memory SQLite.
/// </summary>
public class RepositoryTests : IDisposable
{
    /// <summary>
    /// One code is enough here, because any added error stops a commit.
    /// </summary>
    public enum SaveError { Invalid }

    public class Widget : IEntity
    {
        public int Id { get; set; }
        public int ApplicationId { get; set; }
        public string Name { get; set; } = "";
    }

    public class TestDb(DbContextOptions<TestDb> options) : DbContext(options), IDorlalorDbContext
    {
        public DbSet<Widget> Widgets => Set<Widget>();
        public IDbContextTransaction BeginTransaction() => Database.BeginTransaction();
        public IDbContextTransaction CurrentTransaction => Database.CurrentTransaction!;
    }

    private class WidgetRepository(TestDb db) : BaseEntityRepository<TestDb, Widget>(db)
    {
        protected override DbSet<Widget> Entities => DbContext.Widgets;
    }

    /// <summary>
    /// An in-memory SQLite database exists only while its connection stays open. The connection is
    /// opened before the context is built and disposed after it.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");
    private readonly TestDb _db;
    private readonly WidgetRepository _repository;

    public RepositoryTests()
    {
        _connection.Open();
        _db = new TestDb(new DbContextOptionsBuilder<TestDb>().UseSqlite(_connection).Options);
        _db.Database.EnsureCreated();
        _repository = new WidgetRepository(_db);
    }

    public void Dispose()
    {
        _db.Dispose();
        _connection.Dispose();
    }

    /// <summary>
    /// AsNoTracking reads the rows actually stored, not entities the context still tracks.
    /// </summary>
    private string[] StoredNames() => _db.Widgets.AsNoTracking().OrderBy(w => w.Name).Select(w => w.Name).ToArray();

    private async Task AddWidget(string name, int applicationId = 1)
    {
        await _repository.Add(new Widget { ApplicationId = applicationId, Name = name });
        // Add only stages the entity; SaveChangesAsync writes it inside whatever transaction is
        // open.
        await _repository.SaveChangesAsync();
    }

    [Fact]
    public async Task Repository_never_returns_another_applications_row()
    {
        await AddWidget("mine", 1);
        await AddWidget("theirs", 2);
        var theirs = _db.Widgets.Single(w => w.Name == "theirs");

        // Every read takes an application id. Another application's row is left out of GetAll,
        // FindById returns null for it, and GetById throws.
        Assert.Equal(new[] { "mine" }, (await _repository.GetAll(1)).Select(w => w.Name));
        Assert.Null(await _repository.FindById(1, theirs.Id));
        Assert.Same(theirs, await _repository.FindById(2, theirs.Id));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _repository.GetById(1, theirs.Id));

        _repository.Remove(theirs);
        _repository.SaveChanges();
        Assert.Equal(new[] { "mine" }, StoredNames());
    }

    [Fact]
    public async Task Transaction_commits_only_without_errors()
    {
        using (var transaction = _db.BeginDorlalorTransaction<SaveError>())
        {
            await AddWidget("rejected");
            // Once an error is added, Commit returns it instead of committing. Disposing the
            // transaction then rolls back the widget saved inside it.
            transaction.Add(SaveError.Invalid, "no", ["Name"]);
            Assert.Equal(SaveError.Invalid, transaction.Commit()!.ErrorCode);
        }
        Assert.Empty(StoredNames());
        // Clears the entities left tracked by the rolled-back save, so the next SaveChanges does
        // not write them again.
        _db.ChangeTracker.Clear();

        using (var transaction = _db.BeginDorlalorTransaction<SaveError>())
        {
            await AddWidget("kept");
            // With no errors, CommitAndReturnAsync commits and returns the given value as Right.
            Assert.Equal(7, (await transaction.CommitAndReturnAsync(7)).RightToList().Single());
        }
        Assert.Equal(new[] { "kept" }, StoredNames());
    }

    [Fact]
    public async Task Nested_transaction_rolls_back_to_its_savepoint_on_dispose()
    {
        using (var outer = _db.BeginDorlalorTransaction<SaveError>())
        {
            await AddWidget("outer");
            // Disposing a nested transaction without committing rolls back only its own writes.
            // The outer row survives, as the final names show.
            using (var inner = _db.BeginDorlalorTransaction<SaveError>())
            {
                await AddWidget("inner");
            }
            _db.ChangeTracker.Clear();
            using (var committed = _db.BeginDorlalorTransaction<SaveError>())
            {
                await AddWidget("nested");
                Assert.Null(committed.Commit());
            }
            Assert.Null(await outer.CommitAsync());
        }
        Assert.Equal(new[] { "nested", "outer" }, StoredNames());
    }

    [Fact]
    public async Task CommitOnSuccess_commits_on_success_only()
    {
        await _db.BeginTransaction().CommitOnSuccess(AddWidget("task"));
        // The exception propagates and nothing is committed, so "thrown" is absent from the stored
        // names.
        await Assert.ThrowsAsync<Exception>(() => _db.BeginTransaction().CommitOnSuccess(AddWidget("thrown").ContinueWith(_ => throw new Exception())));
        _db.ChangeTracker.Clear();

        var transaction = _db.BeginTransaction();
        await AddWidget("left");
        // A Left result leaves the transaction uncommitted, so "left" is never stored.
        Assert.True(transaction.CommitOnSuccess(Left<string, int>("failed")).IsLeft);
        _db.ChangeTracker.Clear();

        transaction = _db.BeginTransaction();
        await AddWidget("right");
        Assert.Equal(1, (await transaction.CommitOnSuccess(RightAsync<string, int>(1)).ToEither()).RightToList().Single());

        transaction = _db.BeginTransaction();
        await AddWidget("result");
        Assert.Equal(2, await transaction.CommitOnSuccess(Task.FromResult(2)));

        Assert.Equal(new[] { "result", "right", "task" }, StoredNames());
    }
}
