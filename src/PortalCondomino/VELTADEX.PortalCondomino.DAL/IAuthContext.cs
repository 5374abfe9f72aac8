/*
 * Unit of work that the services and the repository take through a factory: four tables plus
 * IDbContext's save and update, so that either Entity Framework or an in-memory context can serve.
 */
using System.Data.Entity;
using VELTADEX.PortalCondomino.Entities;
using VELTADEX.PortalCondomino.Entities.Budgets;
using VELTADEX.PortalCondomino.Entities.Users;
using VELTADEX.UTL.Interfaces;

namespace VELTADEX.PortalCondomino.DAL
{
  public interface IAuthContext : IDbContext
  {
    DbSet<User> Users { get; }
    DbSet<UserResetPasswordRequest> UserResetPasswordRequests { get; }
    DbSet<BudgetRequest> BudgetRequests { get; }
    DbSet<AdminData> AdminData { get; }
  }
}
