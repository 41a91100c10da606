using OblaRo.Data;
using System.Diagnostics.CodeAnalysis;

namespace OblaRo.Services
{
    /// <summary>Hands out holds on the case whose in-memory repository is open.</summary>
    public class CaseContextSource : ICaseContextSource
    {
        /// <summary>The repository of the open case; null when no case is open.</summary>
        public Repository? OpenCaseRepository { get; set; }

        public bool TryHold([MaybeNullWhen(false)] out CaseHold context)
        {
            var repository = OpenCaseRepository;

            context = repository is null ? null : new CaseHold(repository);

            return context is not null;
        }
    }
}
