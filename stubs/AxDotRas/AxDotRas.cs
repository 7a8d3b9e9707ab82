// Stand-in for AxDotRas (the ActiveX wrapper assembly of the DotRas controls). The main form imports the namespace
// and uses none of its types; a namespace exists in an assembly only with a type, so this one holds a marker.
namespace AxDotRas
{
    /// <summary>Метка пространства имен: ни один тип AxDotRas программой не используется.</summary>
    public static class AxDotRasNamespace { }
}
