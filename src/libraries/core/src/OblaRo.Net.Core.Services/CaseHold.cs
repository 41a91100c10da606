using OblaRo.Data;

namespace OblaRo.Services
{
    /// <summary>A hold on the open case, released on Dispose.</summary>
    public class CaseHold : DisposableObject
    {
        public CaseHold(Repository repository)
        {
            Repository = repository;
        }

        public Repository Repository { get; }
    }
}
