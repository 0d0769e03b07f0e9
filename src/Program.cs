// The start: creates the game and runs it.
using var game = new CoinDiver.Main();
game.Run();
