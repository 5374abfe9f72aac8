// Stand-in for the portal's AuthContext (Entity Framework 6 over SQL Server): one unit of work over a MemoryStore.
// The portal hands in `() => new AuthContext()`; here `() => new MemoryAuthContext(store)` gives each call a fresh context over the same data.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using VELTADEX.PortalCondomino.DAL;
using VELTADEX.PortalCondomino.Entities;
using VELTADEX.PortalCondomino.Entities.Budgets;
using VELTADEX.PortalCondomino.Entities.Users;

namespace VELTADEX.PortalCondomino.Stubs
{
  public class MemoryAuthContext : IAuthContext
  {
    private readonly List<Func<int>> _saves = new List<Func<int>>();
    private int _changed;

    public MemoryAuthContext(MemoryStore store)
    {
      Users = Table(store.Users);
      UserResetPasswordRequests = Table(store.UserResetPasswordRequests);
      BudgetRequests = Table(store.BudgetRequests);
      AdminData = Table(store.AdminData);
    }

    public DbSet<User> Users { get; }
    public DbSet<UserResetPasswordRequest> UserResetPasswordRequests { get; }
    public DbSet<BudgetRequest> BudgetRequests { get; }
    public DbSet<AdminData> AdminData { get; }

    // Moves the added rows into the store; answers how many rows were added or changed since the last save.
    public Task<int> SaveChangesAsync()
    {
      int count = _saves.Sum(save => save()) + _changed;
      _changed = 0;
      return Task.FromResult(count);
    }

    public void UpdateProperties<T>(T found, T registo) where T : class
    {
      MemorySet<T>.CopyValues(registo, found);
      _changed++;
    }

    /// <summary>
    /// Does nothing here, unlike DbContext, whose Dispose releases its connection and tracked
    /// entities.
    /// </summary>
    public void Dispose()
    {
    }

    private MemorySet<T> Table<T>(List<T> rows) where T : class
    {
      var set = new MemorySet<T>(rows);
      _saves.Add(set.Save);
      return set;
    }
  }
}
