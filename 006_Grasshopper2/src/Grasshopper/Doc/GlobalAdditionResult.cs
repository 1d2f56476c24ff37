/*
 * Three outcomes of a global addition; AlreadyRegistered is zero, the default.
 */
namespace Grasshopper.Doc
{
    public enum GlobalAdditionResult
    {
        AlreadyRegistered,
        SuccessOriginalName,
        SuccessNewName
    }
}
