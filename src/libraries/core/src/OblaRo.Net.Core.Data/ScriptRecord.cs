using OblaRo.Collections;
using System.Threading.Tasks;

namespace OblaRo.Data
{
    /// <summary>A script: an ordered list of scenes.</summary>
    public class ScriptRecord
    {
        public IReadOnlyArray<ISceneRecord> Children { get; set; } = ReadOnlyArray<ISceneRecord>.Empty;

        public int ChildCount => Children.Count;

        /// <summary>Reads the scene at <paramref name="index"/> from the repository.</summary>
        public async Task<ISceneRecord> GetChildAt(int index, IRepositoryReadContext repo)
        {
            var children = await repo.GetChildren<ISceneRecord>(this).ConfigureAwait(false);

            return children[index];
        }
    }
}
