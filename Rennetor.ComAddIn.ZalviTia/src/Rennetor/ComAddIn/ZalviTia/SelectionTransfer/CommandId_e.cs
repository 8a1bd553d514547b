namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// Selection commands of the selections page that are not SolidWorks selection types; the
    /// values lie outside the swSelectType_e range so both can be passed as one int.
    /// </summary>
    public enum CommandId_e
    {
        FEATURE_SELECTION = 1000,
        BODY_SELECTION = 1001
    }
}
