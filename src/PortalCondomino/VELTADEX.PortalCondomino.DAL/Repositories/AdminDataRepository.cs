/*
 * Each Get opens a fresh context from the factory, reads the first AdminData row untracked, and
 * disposes the context; it answers null when the table is empty.
 */
using System;
using System.Linq;
using VELTADEX.PortalCondomino.Entities;

namespace VELTADEX.PortalCondomino.DAL.Repositories
{
  public class AdminDataRepository
  {
    private readonly Func<IAuthContext> _dbContextFactory;

    public AdminDataRepository(Func<IAuthContext> dbContextFactory)
    {
      _dbContextFactory = dbContextFactory;
    }

    public AdminData Get()
    {
      using (var dbContext = _dbContextFactory())
      {
        return dbContext.AdminData.AsNoTracking().FirstOrDefault();
      }
    }
  }
}
