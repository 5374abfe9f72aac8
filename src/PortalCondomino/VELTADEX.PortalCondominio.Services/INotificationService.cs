/*
 * Contract for sending mail, either to a given recipient with copies and priority, or through
 * SendMessageToGeral, which takes no recipient; each answers a Result.
 */
using VELTADEX.UTL;

namespace VELTADEX.Controllers.Services
{
  public interface INotificationService
  {
    Result SendMessage(string to, string subject, string body, bool isHtml, int priority, string cc, string bcc);

    Result SendMessageToGeral(string subject, string body, bool isHtml);
  }
}
