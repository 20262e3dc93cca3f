// Stand-in for the BRy component's interop library: there its interfaces are the canonical types. The first commit's
// interface file carries [TypeIdentifier], the mark of interop types embedded in a caller, and the C# compiler hides such
// types from the assemblies that reference them. This attribute, found first inside the namespace, takes that mark's place.
namespace BRySignerCAdESCOMLib
{
    [System.AttributeUsage(System.AttributeTargets.Interface)]
    sealed class TypeIdentifierAttribute : System.Attribute { }
}
