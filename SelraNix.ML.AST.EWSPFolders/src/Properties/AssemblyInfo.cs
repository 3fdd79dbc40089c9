using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("SelraNix.ML.AST.EWSPFolders.Example")]
