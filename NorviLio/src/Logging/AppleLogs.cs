/*
 * Declares the class AppleLogs in the logging namespace, with no members.
 */
namespace NorviLio.Logging
{
  public class AppleLogs{
  }
}
