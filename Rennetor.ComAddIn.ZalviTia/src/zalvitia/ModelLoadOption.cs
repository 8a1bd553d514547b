/*
 * Three load options: new model from a SolidWorks document, Mph from one, or Mph.
 */
namespace zalvitia
{
    public enum ModelLoadOption
    {
        NewModelFromSolidWorksDoc,
        MphFromSolidWorksDoc,
        Mph
    }
}
