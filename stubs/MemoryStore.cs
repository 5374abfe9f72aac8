// Stand-in for the portal's SQL Server database: its tables, as lists in memory, shared by every MemoryAuthContext made over it.
using System.Collections.Generic;
using VELTADEX.PortalCondomino.Entities;
using VELTADEX.PortalCondomino.Entities.Budgets;
using VELTADEX.PortalCondomino.Entities.Users;

namespace VELTADEX.PortalCondomino.Stubs
{
  public class MemoryStore
  {
    public List<User> Users { get; } = new List<User>();
    public List<UserResetPasswordRequest> UserResetPasswordRequests { get; } = new List<UserResetPasswordRequest>();
    public List<BudgetRequest> BudgetRequests { get; } = new List<BudgetRequest>();
    public List<AdminData> AdminData { get; } = new List<AdminData>();
  }
}
