// Stands in for the host SDK's helper that wraps a native diagnostic.
using System.Collections.Generic;
using System.Reflection;

namespace Torritix.Common.DiagWrapper.Helper
{
    public interface IDiagWrapperHelper
    {
        List<string> GetValidItemIds();
    }

    public abstract class BaseDiagWrapperHelper<T> : IDiagWrapperHelper
        where T : new()
    {
        protected readonly T _wrapper = new();

        /// <summary>
        /// The wrapped diagnostic's public GetConfiguration method, null where it has none.
        /// </summary>
        protected readonly MethodInfo? _getConfiguration = typeof(T).GetMethod("GetConfiguration");

        public abstract List<string> GetValidItemIds();
    }
}
