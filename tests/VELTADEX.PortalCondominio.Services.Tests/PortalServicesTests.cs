/*
 * Tests BudgetRequestService, HealthCheckService and AdminDataService over a fresh in-memory store
 * for each test, because xUnit builds a new class instance for every fact. Rows are seeded
 * straight into the store lists, bypassing the context's save, so seeded rows carry their own Ids.
 */
using System.Threading.Tasks;
using VELTADEX.PortalCondomino.Entities;
using VELTADEX.PortalCondomino.Entities.Budgets;
using Xunit;

namespace VELTADEX.PortalCondominio.Services.Tests
{
  public class PortalServicesTests : PortalTest
  {
    [Fact]
    public async Task CreateAsync_StoresTheRequestAndMailsTheGeneralMailbox()
    {
      Assert.True(await Budgets.CreateAsync(new BudgetRequest { ApplicantName = "Ana Silva", BuildingAddress = "Rua do Sol 10, Lisboa" }));

      // The store was empty, so Save gave the highest Id 0 plus one.
      Assert.Equal(1, Assert.Single(Store.BudgetRequests).Id);
      var sent = Assert.Single(Mail.Sent);
      Assert.Equal("geral", sent.To);
      Assert.Contains("Morada: Rua do Sol 10, Lisboa", sent.Body);
    }

    [Fact]
    public async Task CreateAsync_RefusesARequestThatHasAnId()
    {
      // A request with an Id set is refused, so nothing is stored and no row appears.
      Assert.False(await Budgets.CreateAsync(new BudgetRequest { Id = 5 }));
      Assert.Empty(Store.BudgetRequests);
    }

    [Fact]
    public void Find_FiltersByAddressAndByApplicantName()
    {
      Store.BudgetRequests.Add(new BudgetRequest { Id = 1, ApplicantName = "Ana Silva", BuildingAddress = "Rua do Sol 10, Lisboa" });
      Store.BudgetRequests.Add(new BudgetRequest { Id = 2, ApplicantName = "Rui Costa", BuildingAddress = "Avenida do Mar 3, Porto" });

      // Each filter matches on part of the text, and each picks out a different seeded row.
      Assert.Equal(1, Assert.Single(Budgets.Find(new FilterBudgetRequest { BuildingAddress = "Lisboa" })).Id);
      Assert.Equal(2, Assert.Single(Budgets.Find(new FilterBudgetRequest { ApplicantName = "Rui" })).Id);
    }

    [Fact]
    public void Ping_AnswersWhetherAdministrationDataIsStored()
    {
      // With no AdminData row, the repository answers null and Ping answers false.
      Assert.False(Health.Ping());
      Store.AdminData.Add(new AdminData { Id = 1 });
      Assert.True(Health.Ping());
    }

    [Fact]
    public void GetData_ReadsTheAdministrationData_OrAnEmptyOne()
    {
      // An empty table gives a new AdminData, whose Id defaults to 0, instead of null.
      Assert.Equal(0, Admin.GetData().Id);
      Store.AdminData.Add(new AdminData { Id = 7 });
      Assert.Equal(7, Admin.GetData().Id);
    }
  }
}
