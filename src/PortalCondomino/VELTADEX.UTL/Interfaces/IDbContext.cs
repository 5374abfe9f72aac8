/*
 * Disposable unit of work that saves changes, answering a count, and copies entity values.
 */
using System;
using System.Threading.Tasks;

namespace VELTADEX.UTL.Interfaces
{
  public interface IDbContext : IDisposable
  {
    Task<int> SaveChangesAsync();

    void UpdateProperties<T>(T found, T registo) where T : class;
  }
}
