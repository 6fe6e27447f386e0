using System.Runtime.CompilerServices;

// The tests reach the window position store without a window (WPF does not run under Mono).
[assembly: InternalsVisibleTo("telriNo.Tests")]
