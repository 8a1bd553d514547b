namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// AssocBodyMap.VisibilityState of wire (curve) bodies, in the values of
    /// AssocBodyMap.VisibilityTypes: NOT_SHOWN bodies are labelled again on the next sync.
    /// </summary>
    public enum VISIBILITY_STATE
    {
        NOT_SHOWN = AssocBodyMap.VisibilityTypes.NotVisibleInLastSync,
        HIDDEN = AssocBodyMap.VisibilityTypes.VisibleInLastSync
    }
}
