/*
 * Callback contract receiving a command's response text and success flag.
 */
namespace ZalveTor
{
    public interface IRequestHandler
    {
        void OnResult(string pinResponse, bool noerror);
    }
}
