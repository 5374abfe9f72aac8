// Stand-in for an Entity Framework 6 DbSet over one of the portal's SQL Server tables, kept in a list of a MemoryStore.
// Tracked reads give the stored rows; AsNoTracking() reads give copies. It is its own query provider, so that LINQ and FirstOrDefaultAsync() run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace VELTADEX.PortalCondomino.Stubs
{
  public class MemorySet<T> : DbSet<T>, IQueryable<T>, IDbAsyncQueryProvider where T : class
  {
    private readonly List<T> _rows;
    private readonly IQueryable<T> _query;
    private readonly List<T> _added = new List<T>();

    public MemorySet(List<T> rows)
    {
      _rows = rows;
      _query = rows.AsQueryable();
    }

    /// <summary>
    /// A null entity is queued here, unlike EF6's DbSet.Add, which throws ArgumentNullException.
    /// </summary>
    public override T Add(T entity)
    {
      _added.Add(entity);
      return entity;
    }

    public override DbQuery<T> AsNoTracking()
    {
      return new MemorySet<T>(_rows.Select(row => CopyValues(row, Activator.CreateInstance<T>())).ToList());
    }

    // Gives each added row the next Id and stores it; answers how many rows it stored.
    internal int Save()
    {
      var id = typeof(T).GetProperty("Id");
      foreach (T entity in _added)
      {
        id.SetValue(entity, _rows.Select(row => (int)id.GetValue(row)).DefaultIfEmpty().Max() + 1);
        _rows.Add(entity);
      }
      int count = _added.Count;
      _added.Clear();
      return count;
    }

    internal static T CopyValues(T from, T to)
    {
      foreach (var property in typeof(T).GetProperties())
      {
        property.SetValue(to, property.GetValue(from));
      }
      return to;
    }

    Type IQueryable.ElementType => _query.ElementType;
    Expression IQueryable.Expression => _query.Expression;
    IQueryProvider IQueryable.Provider => this;
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => _query.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _query.GetEnumerator();

    IQueryable IQueryProvider.CreateQuery(Expression expression) => _query.Provider.CreateQuery(expression);
    IQueryable<TElement> IQueryProvider.CreateQuery<TElement>(Expression expression) => _query.Provider.CreateQuery<TElement>(expression);
    object IQueryProvider.Execute(Expression expression) => _query.Provider.Execute(expression);
    TResult IQueryProvider.Execute<TResult>(Expression expression) => _query.Provider.Execute<TResult>(expression);
    Task<object> IDbAsyncQueryProvider.ExecuteAsync(Expression expression, CancellationToken cancellationToken) => Task.FromResult(_query.Provider.Execute(expression));
    Task<TResult> IDbAsyncQueryProvider.ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken) => Task.FromResult(_query.Provider.Execute<TResult>(expression));
  }
}
