namespace Velderen.Monitor.Model.Events.Database
{
}
