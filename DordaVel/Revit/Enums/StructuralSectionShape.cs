/*
 * Codes the cross-section shapes of structural members as explicit integers from 0 to 33, with no
 * gaps.
 */
namespace DordaVel.Revit.Enums
{
    public enum StructuralSectionShape
    {
        /// <summary>
        /// Invalid is the default of an unassigned value, while NotDefined at 1 is a separate
        /// member that must be set explicitly.
        /// </summary>
        Invalid = 0,
        NotDefined = 1,
        RectangleParameterized = 2,
        PipeStandard = 3,
        IParallelFlange = 4,
        ISlopedFlange = 5,
        IWideFlange = 6,
        CParallelFlange = 7,
        CSlopedFlange = 8,
        LAngle = 9,
        RectangularBar = 10,
        RoundBar = 11,
        RectangleHSS = 12,
        RoundHSS = 13,
        IWelded = 14,
        ISplitParallelFlange = 15,
        ISplitSlopedFlange = 16,
        StructuralTees = 17,
        CProfile = 18,
        CProfileWithLips = 19,
        CProfileWithFold = 20,
        LProfile = 21,
        LProfileWithLips = 22,
        ZProfile = 23,
        ZProfileWithLips = 24,
        SigmaProfile = 25,
        SigmaProfileWithLips = 26,
        SigmaProfileWithFold = 27,
        UserDefined = 28,
        /// <summary>
        /// Concrete section shapes take 29 to 33, after UserDefined at 28.
        /// </summary>
        ConcreteRectangle = 29,
        ConcreteRectangleCut = 30,
        ConcreteT = 31,
        ConcreteCross = 32,
        ConcreteRound = 33,
    }
}
