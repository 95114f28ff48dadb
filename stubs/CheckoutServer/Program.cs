// Stand-in for the Stripe checkout server. Start it with
//   dotnet run --project stubs/CheckoutServer -- --urls http://127.0.0.1:5090
var app = CheckoutServer.CheckoutStandIn.Create(args);
app.Run();
