/*
 * Outcome of a service call: Success, and a Message saying why it was refused.
 */
namespace VELTADEX.UTL
{
  public class Result
  {
    public bool Success { get; set; }
    public string Message { get; set; }
  }
}
