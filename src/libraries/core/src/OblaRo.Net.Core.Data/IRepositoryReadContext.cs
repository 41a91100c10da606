using OblaRo.Collections;
using System;
using System.Threading.Tasks;

namespace OblaRo.Data
{
    /// <summary>Reads records from a repository until disposed.</summary>
    public interface IRepositoryReadContext : IDisposable
    {
        /// <summary>The child records of <paramref name="parent"/> that are <typeparamref name="T"/>, in order.</summary>
        Task<IReadOnlyArray<T>> GetChildren<T>(object parent);
    }
}
