// Stand-in for the maker's Ash_System_Reflection library (not rebuilt): the project imports its namespace and takes nothing from it.
namespace Ash_System_Reflection.Interop { internal static class NamespaceMarker { } }
