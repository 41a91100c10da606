using OblaRo.Collections;
using OblaRo.Data;
using System.Threading.Tasks;

namespace OblaRo.Models
{
    public class Deposition
    {
        public string Id { get; set; } = string.Empty;

        public Transcript? Transcript { get; set; }

        /// <summary>Reads the deposition's video segments from the repository, in time order.</summary>
        /// <param name="reload">Read again rather than reuse a copy; an in-memory repository always reads afresh.</param>
        public Task<IReadOnlyArray<DepositionSegment>> GetChildren(IRepositoryReadContext repo, bool reload)
        {
            return repo.GetChildren<DepositionSegment>(this);
        }
    }
}
