namespace OblaRo
{
    /// <summary>Base of objects whose state is guarded by their own lock.</summary>
    public class ObservableObject : DisposableObject
    {
    }
}
