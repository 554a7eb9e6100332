/*
 * Lets a caller hand a cancellation token to an object.
 */
using System.Threading;

namespace Cylevo.CS3.Model.Common
{
    public interface ICancellation
    {
        void SetCancellationToken(CancellationToken token);
    }
}
