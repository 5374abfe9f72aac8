// Does the portal's part: joins the four services over the in-memory database and the mail stand-in, then runs each job once.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Serilog;
using VELTADEX.PortalCondomino.DAL;
using VELTADEX.PortalCondomino.DAL.Repositories;
using VELTADEX.PortalCondomino.Entities;
using VELTADEX.PortalCondomino.Entities.Budgets;
using VELTADEX.PortalCondomino.Entities.Users;
using VELTADEX.PortalCondomino.Services;
using VELTADEX.PortalCondomino.Services.Entidades;
using VELTADEX.PortalCondomino.Stubs;

// Builds a console logger, an in-memory store seeded with one AdminData row, and one context
// factory shared by all four services. It then runs user creation, lookup, password change and
// reset, deactivation, budget requests, and the health and admin reads, printing each outcome.
// MailStub records every message, and the reset step reads its token back from the last mail.
ILogger logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
var store = new MemoryStore();
// Added straight into the list, so it bypasses Save and carries its own Id; without it Ping would
// print False and GetData would print 0.
store.AdminData.Add(new AdminData { Id = 1 });
Func<IAuthContext> factory = () => new MemoryAuthContext(store);
var mail = new MailStub();
var repository = new AdminDataRepository(factory);
var users = new UserService(logger, factory, mail);
var budgets = new BudgetRequestService(logger, factory, mail);
var health = new HealthCheckService(logger, repository);
var admin = new AdminDataService(logger, repository);

// The store starts empty, so Save gives the first user Id 1 and the second Id 2, which is why
// GetUser(2) below finds the second user.
await users.CreateUser(new User { VATNumber = "501234567", Name = "Ana Silva", Email = "ana@example.com", Password = "ana-1", Active = true });
await users.CreateUser(new User { VATNumber = "509876543", Name = "Rui Costa", Email = "rui@example.com", Password = "rui-1", Active = true });
User ana = users.GetUser("501234567");
Console.WriteLine($"GetUser(\"501234567\"): {ana.Id} {ana.Name}");
Console.WriteLine($"GetUser(2): {users.GetUser(2).Name}");

var changed = await users.ChangePassword(ana.Id, "ana-1", "ana-2", "ana-2");
Console.WriteLine($"ChangePassword: {changed.Success} {changed.Message}");
var requested = await users.RequestPassword("501234567", "https://portal.example");
Console.WriteLine($"RequestPassword: {requested.Success} {requested.Message}");
// Takes the text after id= up to the next single quote in the reset mail's body; ResetPassword
// accepts that token only once.
string token = Regex.Match(mail.Sent.Last().Body, "id=([^']+)'").Groups[1].Value;
var reset = await users.ResetPassword(token, "ana-3", "ana-3");
Console.WriteLine($"ResetPassword: {reset.Success}; password now {users.GetUser(ana.Id).Password}");
await users.SetStatus(2, false);
Console.WriteLine($"SetStatus(2, false): active {users.GetUser(2).Active}");

Console.WriteLine($"CreateAsync: {await budgets.CreateAsync(new BudgetRequest { ApplicantName = "Ana Silva", BuildingName = "Edifício Sol", BuildingAddress = "Rua do Sol 10, Lisboa", Stories = 6, Habitations = 12 })}");
Console.WriteLine($"CreateAsync: {await budgets.CreateAsync(new BudgetRequest { ApplicantName = "Rui Costa", BuildingName = "Torre Mar", BuildingAddress = "Avenida do Mar 3, Porto", Stories = 10, Elevators = 2 })}");
// Of the two stored addresses, only the Lisbon one matches, so one line prints, with Id 1.
foreach (BudgetRequest found in budgets.Find(new FilterBudgetRequest { BuildingAddress = "Lisboa" }))
  Console.WriteLine($"Find(Lisboa): {found.Id} {found.BuildingName}, {found.BuildingAddress}");

// Prints True because of the seeded AdminData row.
Console.WriteLine($"Ping: {health.Ping()}");
Console.WriteLine($"GetData: AdminData {admin.GetData().Id}");
