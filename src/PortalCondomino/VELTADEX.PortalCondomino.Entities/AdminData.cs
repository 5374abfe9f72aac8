/*
 * Administration data row, read whole by AdminDataRepository; it holds only an Id.
 */
namespace VELTADEX.PortalCondomino.Entities
{
  public class AdminData
  {
    public int Id { get; set; }
  }
}
