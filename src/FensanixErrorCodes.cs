/*
 * Holds integer error codes for workflow failures, numbered consecutively from 20000, such as a
 * missing or duplicate start activity.
 */
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf
{
  public class FensanixErrorCodes
  {
    public const int NoStartActivity = 20000;
    public const int MultipleStartActivities = 20001;
    public const int ExpectedServiceNotAvailable = 20002;
    public const int LastActivityNoFinishActivity = 20003;
    public const int FoundNoSuccessorForSwitchActivity = 20004;
    public const int ExceptionInWorkflow = 20005;
  }
}
