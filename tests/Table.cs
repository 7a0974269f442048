using System;
using System.Collections;
using System.Windows.Forms;

using B;
using CardGame;
using H;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace CardGame.Tests {

/// <summary>
/// the game as the window joins it, driven step by step instead of by its timer
/// </summary>
sealed class Table
    : IDisposable
{
    internal readonly Solitaire Game;
    internal readonly GameWindow Window;

    internal Table()
    {
        Solitaire.GameState.Options = 0;
        Solitaire.GameState.StatusText = null;
        Game = Program.CreateGame();
        Window = new GameWindow( Game );
        Window.Show();
    }

    internal Solitaire.GameState State
    {
        get { return (Solitaire.GameState) Game.v; }
    }

    internal PuzzleBoard Board
    {
        get { return (PuzzleBoard) State.BoardController; }
    }

    /// <summary>
    /// steps until the condition holds; fails after a bounded number of steps
    /// </summary>
    internal void StepUntil( Func<bool> condition )
    {
        for ( int step = 0; step < 500 && !condition(); step++ )
            Game.Step();
        Assert.True( condition() );
    }

    /// <summary>
    /// deals the next deal out and starts the choice of its contract
    /// </summary>
    internal void Deal()
    {
        StepUntil( delegate { return Game.Stock.Count == 0; } );
        Game.Step();
    }

    /// <summary>
    /// clicks the human's contract button with that text
    /// </summary>
    internal void ChooseContract( string text )
    {
        foreach ( Control panel in Panels )
            foreach ( Control button in panel.Controls )
                if ( button.Text == text && button.Enabled )
                {
                    ( (Button) button ).PerformClick();
                    return;
                }
        Assert.Fail( "no open contract " + text );
    }

    /// <summary>
    /// the contract panels while the human chooses, else null
    /// </summary>
    internal Control[] Panels
    {
        get
        {
            if ( Board.TopPanel == null || Board.TopPanel.IsDisposed )
                return null;
            return new Control[] { Board.TopPanel, Board.BottomPanel };
        }
    }

    /// <summary>
    /// the banner of the human's trump contract, else null
    /// </summary>
    internal Control Banner
    {
        get
        {
            foreach ( Control control in Game.Controls )
                if ( control is Panel ) return control;
            return null;
        }
    }

    /// <summary>
    /// the human picks the cards of the hand in order until one is taken; false when none is
    /// </summary>
    internal bool HumanActs()
    {
        int before = Game.i[0].Count;
        foreach ( Card card in (ArrayList) Game.i[0].Clone() )
        {
            Game.Pick( card );
            if ( Game.i[0].Count < before ) return true;
        }
        return false;
    }

    /// <summary>
    /// plays the deal to its end, the human taking the first open contract, trump when the
    /// banner asks, and the first cards the rules accept
    /// </summary>
    internal void PlayDeal()
    {
        int over = 0;
        EventHandler counter = delegate { over++; };
        Game.DealOver += counter;
        for ( int step = 0; step < 2000 && over == 0; step++ )
        {
            if ( Panels != null )
            {
                foreach ( Control panel in Panels )
                    foreach ( Control button in panel.Controls )
                        if ( button.Enabled && Panels != null ) ( (Button) button ).PerformClick();
            }
            else if ( Banner != null )
                ( (Button) Banner.Controls[0] ).PerformClick();
            else if ( !HumanActs() )
                Game.Step();
        }
        Game.DealOver -= counter;
        Assert.Equal( 1, over );
    }

    /// <summary>
    /// deals, takes the contract with that text for the human and lays aside the first two cards
    /// allowed, so that the human leads the first trick
    /// </summary>
    internal void StartTricks( string contract )
    {
        Deal();
        ChooseContract( contract );
        if ( Banner != null )
            ( (Button) Banner.Controls[1] ).PerformClick();
        StepUntil( delegate { return Game.i[0].Count == 12; } );
        while ( Game.Talon.Count < 2 )
            Assert.True( HumanActs() );
        Game.Step();
        Assert.Equal( 0, Game.g );
    }

    /// <summary>
    /// moves the cards, each given as suit * 10 + rank, into the pile, swapping each with a card
    /// of the pile that is not asked for
    /// </summary>
    internal void Give( Pile hand, params int[] codes )
    {
        ArrayList kept = new ArrayList();
        foreach ( int code in codes )
        {
            Card wanted = null;
            Pile holder = null;
            foreach ( Pile pile in new Pile[] { Game.i[0], Game.i[1], Game.i[2], Game.Talon, Game.Stock } )
            {
                if ( pile.X( code / 10, code % 10 ) != null )
                {
                    holder = pile;
                    wanted = pile.X( code / 10, code % 10 );
                }
            }
            if ( holder != hand )
            {
                Card given = null;
                foreach ( Card card in hand )
                    if ( given == null && !kept.Contains( card ) && Array.IndexOf( codes, card.P * 10 + card.O ) < 0 )
                        given = card;
                holder[holder.IndexOf( wanted )] = given;
                hand.Remove( given );
                Pile single = new Pile();
                single.Add( wanted );
                hand.MoveIn( ref single, 0, hand == Game.i[0] );
            }
            kept.Add( wanted );
        }
    }

    public void Dispose()
    {
        Window.Dispose();
    }
}

}
