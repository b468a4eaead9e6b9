// Stand-in for the networking middleware: its generated code in the game overrides internal members.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game")]
