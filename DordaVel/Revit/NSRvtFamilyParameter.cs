namespace DordaVel.Revit
{ /// <summary>
  /// NSRvt参数定义
  /// </summary>
    public class NSRvtFamilyParameter
    {
    }
}
