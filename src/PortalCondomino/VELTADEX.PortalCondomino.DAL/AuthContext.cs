/*
 * Entity Framework 6 unit of work over the connection string named AuthContext, exposing the four
 * tables the services use. UpdateProperties copies registo's property values onto found's entry,
 * so the next SaveChangesAsync writes them.
 */
using System.Data.Entity;
using VELTADEX.PortalCondomino.Entities;
using VELTADEX.PortalCondomino.Entities.Budgets;
using VELTADEX.PortalCondomino.Entities.Users;

namespace VELTADEX.PortalCondomino.DAL
{
  public class AuthContext : DbContext, IAuthContext
  {
    public AuthContext() : base("name=AuthContext")
    {
    }

    public DbSet<User> Users { get; set; }
    public DbSet<UserResetPasswordRequest> UserResetPasswordRequests { get; set; }
    public DbSet<BudgetRequest> BudgetRequests { get; set; }
    public DbSet<AdminData> AdminData { get; set; }

    public void UpdateProperties<T>(T found, T registo) where T : class
    {
      Entry(found).CurrentValues.SetValues(registo);
    }
  }
}
