/*
 * Reads the admin data record through the repository, substituting an empty AdminData when none is
 * stored; repository exceptions are logged and then rethrown.
 */
using System;
using VELTADEX.PortalCondomino.DAL.Repositories;
using VELTADEX.PortalCondomino.Entities;

using VELTADEX.UTL;
using Serilog;

namespace VELTADEX.PortalCondomino.Services
{
  public class AdminDataService
  {
    private readonly ILogger _logger;
    private readonly AdminDataRepository _repo;

    public AdminDataService(ILogger logger, AdminDataRepository repository)
    {
      _logger = logger;
      _repo = repository;
    }

    public AdminData GetData()
    {
      try
      {
        // Callers therefore never receive null, only a stored or a default-constructed record.
        return _repo.Get() ?? new AdminData();
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        throw;
      }
    }
  }
}
