using System.Runtime.CompilerServices;

// The tests reach the framework's internal classes (script engine, CFile, CString).
[assembly: InternalsVisibleTo("Galvarex.Tests")]
