/*
 * Checks storage reachability: Ping returns true when the admin data read yields a record, and
 * false when it yields null or throws, logging the exception.
 */
using System;
using VELTADEX.PortalCondomino.DAL.Repositories;
using VELTADEX.UTL;
using Serilog;

namespace VELTADEX.PortalCondomino.Services
{
  public class HealthCheckService
  {
    private readonly ILogger _logger;
    private readonly AdminDataRepository _repo;

    public HealthCheckService(ILogger logger, AdminDataRepository repository)
    {
      _logger = logger;
      _repo = repository;
    }

    public bool Ping()
    {
      try
      {
        return _repo.Get() != null;
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        return false;
      }
    }
  }
}
