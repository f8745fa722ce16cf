/*
 * Codes a structural element's material category, with zero meaning Undefined.
 */
namespace DordaVel.Revit.Enums
{
    public enum StructuralMaterialType
    {
        Undefined = 0,
        Steel = 1,
        Concrete = 2,
        Wood = 3,
        Other = 4,
        PrecastConcrete = 5,
        Generic = 6,
        Aluminum = 7,
    }
}
