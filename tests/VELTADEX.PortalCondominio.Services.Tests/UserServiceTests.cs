/*
 * Tests UserService over a store seeded in the constructor with one active user, Id 1, password
 * secreta. Refusals are checked by their Message text, and the refusal tests then confirm that the
 * stored password is untouched. Reset tests read the token back from the last mailed body, so
 * RequestPassword must run before MailedToken is called, or Last() throws on an empty list.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VELTADEX.PortalCondomino.Entities.Users;
using VELTADEX.UTL;
using Xunit;

namespace VELTADEX.PortalCondominio.Services.Tests
{
  public class UserServiceTests : PortalTest
  {
    /// <summary>
    /// ResetPassword gives this message for a token it will not honour: one with no request, one
    /// requested too long ago, and one already used.
    /// </summary>
    private const string NotRequested = "Não foi encontrado registo de pedido de alteração de password para este utilizador nas últimas 24 horas!";

    public UserServiceTests()
    {
      // Seeded with Id 1, so the next created user gets Id 2 from MemorySet.Save's highest Id plus
      // one.
      Store.Users.Add(new User { Id = 1, VATNumber = "501234567", Name = "Ana Silva", Email = "ana@example.com", Password = "secreta", Active = true });
    }

    private string MailedToken()
    {
      // Takes the text after id= up to the next single quote in the last mail's body; there is no
      // match unless the link is followed by a single quote.
      return Regex.Match(Mail.Sent.Last().Body, "id=([^']+)'").Groups[1].Value;
    }

    [Fact]
    public void GetUser_FindsByVatNumberAndById()
    {
      Assert.Equal("Ana Silva", Users.GetUser("501234567").Name);
      Assert.Equal("501234567", Users.GetUser(1).VATNumber);
    }

    [Fact]
    public async Task CreateUser_StoresTheUserUnderTheNextId()
    {
      Assert.True(await Users.CreateUser(new User { VATNumber = "509876543", Name = "Rui Costa", Email = "rui@example.com", Password = "rui" }));

      // The new user got Id 2: the highest stored Id, 1, plus one.
      Assert.Equal("509876543", Users.GetUser(2).VATNumber);
      // A user that already has an Id is refused, so the count stays at 2.
      Assert.False(await Users.CreateUser(Users.GetUser(1)));
      Assert.Equal(2, Store.Users.Count);
    }

    [Fact]
    public async Task ChangePassword_StoresTheNewPassword()
    {
      Assert.True((await Users.ChangePassword(1, "secreta", "nova", "nova")).Success);
      Assert.Equal("nova", Users.GetUser(1).Password);
    }

    [Fact]
    public async Task ChangePassword_Refuses()
    {
      // Each call breaks just one rule, so each message ties to one check; in the
      // unchanged-password case the current password is right, yet the call is still refused.
      Assert.Equal("As passwords não podem estar vazias!", (await Users.ChangePassword(1, "secreta", "", "nova")).Message);
      Assert.Equal("A password de confirmação não é igual à nova password!", (await Users.ChangePassword(1, "secreta", "nova", "outra")).Message);
      Assert.Equal("A nova password é a mesma que a anterior!", (await Users.ChangePassword(1, "secreta", "secreta", "secreta")).Message);
      Assert.Equal("Não foi possível alterar a password!", (await Users.ChangePassword(1, "errada", "nova", "nova")).Message);
      // Only user 1 exists, so Id 2 is unknown.
      Assert.Equal("Não foi encontrado o utilizador", (await Users.ChangePassword(2, "secreta", "nova", "nova")).Message);
      // None of the refused calls changed the stored password.
      Assert.Equal("secreta", Users.GetUser(1).Password);
    }

    [Fact]
    public async Task RequestPassword_StoresTheRequestAndMailsTheLink()
    {
      // The link is the given base URL, followed by /Account/ResetPassword?id= and the token.
      Assert.True((await Users.RequestPassword("501234567", "https://portal")).Success);

      var sent = Assert.Single(Mail.Sent);
      Assert.Equal("ana@example.com", sent.To);
      var request = Assert.Single(Store.UserResetPasswordRequests);
      Assert.Equal(request.ResetUrl, "https://portal/Account/ResetPassword?id=" + MailedToken());
      // The token holds more than the user's id and the time of the request.
      Assert.NotEqual("1_" + request.CreatedAt.ToBinary(), Encoding.UTF8.GetString(Convert.FromBase64String(MailedToken())));
    }

    [Fact]
    public async Task RequestPassword_ForAnUnknownVatNumber_SendsNoMail()
    {
      // No user has this VAT number, so the call fails and no mail goes out.
      Assert.False((await Users.RequestPassword("999999990", "https://portal")).Success);
      Assert.Empty(Mail.Sent);
    }

    [Fact]
    public async Task ResetPassword_WithTheMailedToken_StoresTheNewPassword()
    {
      await Users.RequestPassword("501234567", "https://portal");

      Assert.True((await Users.ResetPassword(MailedToken(), "nova", "nova")).Success);
      Assert.Equal("nova", Users.GetUser(1).Password);

      // A request made 23 hours 59 minutes ago is still within its 24 hours, on whatever day it was made.
      Store.UserResetPasswordRequests.Add(new UserResetPasswordRequest { Id = 2, UserId = 1, ResetUrl = "https://portal/Account/ResetPassword?id=MV8x", CreatedAt = DateTime.Now.AddMinutes(-1439) });
      Assert.True((await Users.ResetPassword("MV8x", "outra", "outra")).Success);
    }

    [Fact]
    public async Task ResetPassword_Refuses()
    {
      // An empty token is refused with the same message as an empty password.
      Assert.Equal("As passwords não podem estar vazias!", (await Users.ResetPassword("", "nova", "nova")).Message);
      // "MV8w" is user 1's token "1_0", which no request holds.
      Assert.Equal(NotRequested, (await Users.ResetPassword("MV8w", "nova", "nova")).Message);
      // "MV8x" ("1_1") was requested two days ago.
      Store.UserResetPasswordRequests.Add(new UserResetPasswordRequest { Id = 1, UserId = 1, ResetUrl = "https://portal/Account/ResetPassword?id=MV8x", CreatedAt = DateTime.Now.AddDays(-2) });
      // A request two days old falls outside the 24 hours and is refused like a missing one.
      Assert.Equal(NotRequested, (await Users.ResetPassword("MV8x", "nova", "nova")).Message);

      await Users.RequestPassword("501234567", "https://portal");
      // The first reset with the mailed token succeeds and sets the password to nova.
      await Users.ResetPassword(MailedToken(), "nova", "nova");
      // Reusing the same token is refused, and the password stays as the first reset left it.
      Assert.Equal(NotRequested, (await Users.ResetPassword(MailedToken(), "outra", "outra")).Message);
      Assert.Equal("nova", Users.GetUser(1).Password);
    }

    [Fact]
    public async Task SetStatus_DeactivatesTheUser()
    {
      // Answers true when the user exists and its Active flag is set.
      Assert.True(await Users.SetStatus(1, false));

      Assert.False(Users.GetUser(1).Active);
    }

    [Fact]
    public async Task SetStatus_OnAnUnknownId_ChangesNothing()
    {
      // An unknown Id answers false and leaves the only user active.
      Assert.False(await Users.SetStatus(2, false));

      Assert.True(Assert.Single(Store.Users).Active);
    }
  }
}
