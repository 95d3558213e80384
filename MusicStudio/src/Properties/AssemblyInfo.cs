using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MusicStudio.Tests")]
