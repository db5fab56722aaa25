/*
 * Error, coded status and per-record status callbacks that give record name, index, count, status
 * and source.
 */
namespace Ibe200.Database
{
    public interface IStatusSink
    {
        void OnError(int errorCode, string description);
        void OnStatus(int code, int subCode, string message);
        void OnRecordStatus(string recordName, int recordIndex, int recordCount, int statusCode, string statusText, string detail, string source);
    }
}
