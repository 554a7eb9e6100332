/*
 * Stores task objects under a key and loads them back by identifier.
 */
namespace Cylevo.CS3.Service.Web.TaskHost
{
    public interface ITaskStorage
    {
        bool Save(object task, string key);
        object Load(string taskId);
    }
}
