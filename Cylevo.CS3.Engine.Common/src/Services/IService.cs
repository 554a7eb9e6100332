/*
 * Base contract that gives every service a name and a description.
 */
namespace Cylevo.CS3.Engine.Common.Services
{
    public interface IService
    {
        string Name { get; }
        string Description { get; }
    }
}
