/*
 * Settable scene record holding an attachment and its parent script.
 */
namespace OblaRo.Data
{
    public class SceneRecord : ISceneRecord
    {
        public object? Attachment { get; set; }

        public ScriptRecord? Parent { get; set; }
    }
}
