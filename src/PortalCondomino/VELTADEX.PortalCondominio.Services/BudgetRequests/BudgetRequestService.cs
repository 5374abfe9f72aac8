/*
 * Stores new budget requests and searches existing ones, opening a fresh context from the injected
 * factory for each call and disposing it before returning. CreateAsync saves the request, then
 * emails a summary through the notification service, and reports failure as false rather than
 * throwing. Find builds a filtered query and rethrows errors after logging them.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading.Tasks;
using VELTADEX.Controllers.Services;
using VELTADEX.PortalCondomino.DAL;
using VELTADEX.PortalCondomino.Entities.Budgets;
using VELTADEX.UTL;
using Serilog;

namespace VELTADEX.PortalCondomino.Services
{
  public class BudgetRequestService
  {
    private readonly ILogger _logger;
    private Func<IAuthContext> _dbContextFactory;
    private INotificationService _notification;

    public BudgetRequestService(ILogger logger, Func<IAuthContext> dbContextFactory, INotificationService notification)
    {
      _logger = logger;
      _dbContextFactory = dbContextFactory;
      _notification = notification;
    }

    public async Task<bool> CreateAsync(BudgetRequest request)
    {
      // Only unsaved requests (Id zero or below) are accepted; a null request or missing factory
      // yields false instead of an exception.
      if (request == null || request.Id > 0 || _dbContextFactory == null)
        return false;

      try
      {
        using (var dbContext = _dbContextFactory())
        {
          request.CreatedOn = DateTime.Now;

          dbContext.BudgetRequests.Add(request);

          // A save that writes no rows counts as failure, so no notification is sent.
          if (await dbContext.SaveChangesAsync() <= 0)
            return false;

          // The result is the notification's success flag, so a request that was saved can still
          // return false if the message fails.
          return _notification.SendMessageToGeral("Pedido de orçamento para novo condomínio", $@"
Foi criado um novo pedido de orçamento de condomínio com os seguintes dados:
Candidato:
  Nome: {request.ApplicantName ?? ""}
  Email: {request.ApplicantEmail ?? ""}
  Telefone: {request.ApplicantPhoneNumber ?? ""}

Edifício:
  Nome: {request.BuildingName ?? ""}
  Morada: {request.BuildingAddress ?? ""}
  Idade: {request.BuildingAge}
  Andares: {request.Stories}
  Elevadores: {request.Elevators}
  Frações:
    Habitação: {request.Habitations}
    Escritórios: {request.Offices}
    Garagens: {request.Garages}
    Armazenamento: {request.Storage}
    Outros: {request.OtherFractions}

Informação adicional:
{request.OtherInformation ?? ""}

",
false).Success;
        }
      }
      catch (DbEntityValidationException ex)
      {
        // Joins every validation message across all failing entities with semicolons into one log
        // line.
        _logger.Error(ex.Message + " -----> " + ex.EntityValidationErrors.Select(sel => sel.ValidationErrors.Select(x => x.ErrorMessage).Aggregate((prev, curr) => prev + ";" + curr)).Aggregate((prev, curr) => prev + ";" + curr), ex);
        return false;
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        return false;
      }
    }

    public ICollection<BudgetRequest> Find(FilterBudgetRequest filter)
    {
      if (_dbContextFactory == null)
        return null;

      try
      {
        using (var dbContext = _dbContextFactory())
        {
          // Tracking is skipped because the entities are only read and outlive the disposed
          // context.
          var query = dbContext.BudgetRequests.AsNoTracking().Select(f => f);

          // A null filter or blank fields return all rows; each filled field adds a substring
          // match, and both combine with AND.
          if (filter != null && !string.IsNullOrWhiteSpace(filter.BuildingAddress))
            query = query.Where(sel => sel.BuildingAddress.Contains(filter.BuildingAddress));

          if (filter != null && !string.IsNullOrWhiteSpace(filter.ApplicantName))
            query = query.Where(sel => sel.ApplicantName.Contains(filter.ApplicantName));

          // ToList runs the query before the using block disposes the context.
          return query.ToList();
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        throw;
      }
    }
  }
}
