using System.Runtime.CompilerServices;

// The tests reach the client's internal classes (most of the game's classes are internal).
[assembly: InternalsVisibleTo("Client.Tests")]
