// The tests reach the settings file manager (XmlManager) directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
