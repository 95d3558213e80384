// Stand-in for the maker's Ash.Sounds library (not rebuilt): the project imports its namespace and plays nothing from it.
namespace Ash.Sounds { internal static class NamespaceMarker { } }
