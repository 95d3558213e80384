// Stand-in for the maker's Ash_Debug library (not rebuilt): the project imports its namespace and takes nothing from it.
namespace Ash_Debug { internal static class NamespaceMarker { } }
