using System.Diagnostics.CodeAnalysis;

namespace OblaRo.Services
{
    public interface ICaseContextSource
    {
        /// <summary>Holds the open case until the context is disposed; false when no case is open.</summary>
        bool TryHold([MaybeNullWhen(false)] out CaseHold context);
    }
}
