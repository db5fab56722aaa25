/*
 * Internal receiver for named start and end markers, text, and named PdfObject values.
 */
namespace Ibe200.Database
{
    internal interface IMessageSink
    {
        void OnStart(string name);
        void OnEnd(string name);
        void OnText(string text);
        void OnObject(string name, PdfObject value);
    }
}
