/*
 * Portal user, looked up by Id or VATNumber; Active false marks a deactivated account.
 */
namespace VELTADEX.PortalCondomino.Entities.Users
{
  public class User
  {
    public int Id { get; set; }
    public string VATNumber { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public bool Active { get; set; }
  }
}
