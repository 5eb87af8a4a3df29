/*
 * Result of a drive operation: success flag, message and untyped payload.
 */
namespace WELSANIA.Cloud
{
    public class DriveResponse
    {
         public string Message;
        
         public object Data;
         public bool Success;
    }
}
