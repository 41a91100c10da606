namespace OblaRo.Data
{
    /// <summary>A scene of a script; its attachment is what the scene shows, e.g. a designation.</summary>
    public interface ISceneRecord
    {
        object? Attachment { get; }

        ScriptRecord? Parent { get; }
    }
}
