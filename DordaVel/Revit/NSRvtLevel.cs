namespace DordaVel.Revit
{ /// <summary>
  /// NSRvt标高
  /// </summary>
    public class NSRvtLevel
    {
    }
}
