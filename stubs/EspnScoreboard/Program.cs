// Stand-in for ESPN's public soccer scoreboard. Start it with
//   dotnet run --project stubs/EspnScoreboard -- --urls http://127.0.0.1:5080 --data stubs/EspnScoreboard/scoreboard.json
var app = EspnScoreboard.ScoreboardServer.Create(args);
app.Run();
