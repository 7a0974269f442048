using System;
using System.Windows.Forms;

using B;
using D;
using H;

namespace CardGame {

/// <summary>
/// the start
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run( new GameWindow( CreateGame() ) );
    }

    /// <summary>
    /// the game with its three seats, the human at seat 0, and its state
    /// </summary>
    internal static Solitaire CreateGame()
    {
        PileDefinition[] seats = new PileDefinition[] {
            new PileDefinition( "You", "You", 0 ),
            new PileDefinition( "West", "West", 50 ),
            new PileDefinition( "East", "East", 75 )
        };
        Solitaire game = new Solitaire( seats, 0, typeof( Program ).Module );
        // 22 is the key of the hearts suit's word (W( 18 + suit )).
        game.v = new Solitaire.GameState(
            seats.Length, 0, Lookup, CardGameBase.W( 22 ),
            new PuzzleBoard.CompletionCallback( game.BeginPlay )
        );
        return game;
    }

    private static string Lookup( short key )
    {
        return CardGameBase.W( key );
    }
}

}
