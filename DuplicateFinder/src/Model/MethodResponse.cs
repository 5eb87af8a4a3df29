/*
 * Two plain data holders: a success flag with a message, and a source and destination pair.
 */
namespace DuplicateFinder.Model
{
    public class MethodResponse
    {
        public bool IsSuccess;
        public string Message;
    }

    public class RestoreData
    {
        public string Source;
        public string Destination;
    }
}
