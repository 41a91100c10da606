/*
 * Keeps a snapshot of child records for each parent object and hands out read contexts that query
 * those children by type. SetChildren and GetChildren lock the same dictionary, so writes and
 * reads on different threads do not overlap. Each read returns a fresh ReadOnlyArray.
 */
using OblaRo.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace OblaRo.Data
{
    /// <summary>An in-memory repository holding each record's child records.</summary>
    public class Repository
    {
        /// <summary>
        /// Parents are matched by their own equality; each value is an immutable snapshot.
        /// </summary>
        private readonly Dictionary<object, IReadOnlyArray<object>> _children = new();

        public void SetChildren(object parent, IEnumerable<object> children)
        {
            lock (_children)
            {
                // Replaces any earlier list for the same parent; the children are enumerated now,
                // inside the lock.
                _children[parent] = children.ToReadOnly();
            }
        }

        public Task<IRepositoryReadContext> OpenRead()
        {
            // Returns a task that has already completed; no work is deferred.
            return Task.FromResult<IRepositoryReadContext>(new ReadContext(this));
        }

        private sealed class ReadContext : DisposableObject, IRepositoryReadContext
        {
            private readonly Repository _repository;

            public ReadContext(Repository repository)
            {
                _repository = repository;
            }

            public Task<IReadOnlyArray<T>> GetChildren<T>(object parent)
            {
                lock (_repository._children)
                {
                    // OfType drops children that are not T. An unknown parent gives an empty array
                    // instead of an error. The lazy query is materialised by ToReadOnly while the
                    // lock is still held.
                    var children = _repository._children.TryGetValue(parent, out var found) ? found.OfType<T>() : Enumerable.Empty<T>();

                    return Task.FromResult(children.ToReadOnly());
                }
            }
        }
    }
}
