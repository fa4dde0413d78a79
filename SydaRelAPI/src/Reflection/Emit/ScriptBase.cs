using SydaRel.API.Threading;

using System.Diagnostics.SymbolStore;
using System.Reflection.Emit;
using System.Resources;
using System.Security.Permissions;
using System.Security;

namespace SydaRel.API.Reflection.Emit
{
 /// <summary>
 /// Abstract base class for dynamic scripts.
 /// </summary>

 public abstract class ScriptBase
 {
  /// <summary>
  /// The dynamic method that the ClassBuilder must generate to inherit from us!
  /// </summary>
  /// <param name="context"></param>
  protected abstract void DynamicMethod(object context);

  /// <summary>
  /// Call to run the script.
  /// </summary>
  /// <param name="context"></param>
  public void Run(object context)
  {
   // Derived classes supply DynamicMethod, and context passes through unchanged.
   DynamicMethod(context);
  }
 }
}
