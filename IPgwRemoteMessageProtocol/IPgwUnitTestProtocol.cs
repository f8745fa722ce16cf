/*
 * Declares running a unit test by file name and reading the recent failure reason.
 */
namespace IPgwRemoteMessageProtocol
{
    public interface IPgwUnitTestProtocol
    {
        bool RunUnitTest(string file_name);

        string GetRecentFailedReason();
    }
}
