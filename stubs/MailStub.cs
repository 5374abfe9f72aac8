// Stand-in for the portal's notification service, which sends mail: it records each message, writes it to the console and answers Success.
using System;
using System.Collections.Generic;
using VELTADEX.Controllers.Services;
using VELTADEX.UTL;

namespace VELTADEX.PortalCondomino.Stubs
{
  public class MailStub : INotificationService
  {
    public List<(string To, string Subject, string Body)> Sent { get; } = new List<(string To, string Subject, string Body)>();

    public Result SendMessage(string to, string subject, string body, bool isHtml, int priority, string cc, string bcc)
    {
      Sent.Add((to, subject, body));
      Console.WriteLine($"[mail to {to}] {subject}{Environment.NewLine}{body}");
      return new Result { Success = true };
    }

    public Result SendMessageToGeral(string subject, string body, bool isHtml)
    {
      return SendMessage("geral", subject, body, isHtml, 0, null, null);
    }
  }
}
