/*
 * Base class that each test class derives from. Field initialisers create Store and Mail before
 * the constructor runs, so the factory lambda and the services can use them. Each test instance
 * gets its own store and mailbox, Logger.None discards logging, and the shared factory lets every
 * service see rows the others saved.
 */
using System;
using Serilog.Core;
using VELTADEX.PortalCondomino.DAL;
using VELTADEX.PortalCondomino.DAL.Repositories;
using VELTADEX.PortalCondomino.Services;
using VELTADEX.PortalCondomino.Services.Entidades;
using VELTADEX.PortalCondomino.Stubs;

namespace VELTADEX.PortalCondominio.Services.Tests
{
  // The portal's part: the four services joined over one in-memory store and the mail stand-in.
  public abstract class PortalTest
  {
    protected readonly MemoryStore Store = new MemoryStore();
    protected readonly MailStub Mail = new MailStub();
    protected readonly UserService Users;
    protected readonly BudgetRequestService Budgets;
    protected readonly HealthCheckService Health;
    protected readonly AdminDataService Admin;

    protected PortalTest()
    {
      Func<IAuthContext> factory = () => new MemoryAuthContext(Store);
      var repository = new AdminDataRepository(factory);
      Users = new UserService(Logger.None, factory, Mail);
      Budgets = new BudgetRequestService(Logger.None, factory, Mail);
      Health = new HealthCheckService(Logger.None, repository);
      Admin = new AdminDataService(Logger.None, repository);
    }
  }
}
