/*
 * Drives deals through the test Table to check the play rules. It covers a computer chooser's
 * contract and discard, the human's choice through the panels, naming trump, laying cards aside,
 * scoring discards, following suit, computer play, trick winners, the board hint and booking
 * points. Several tests set the static Solitaire.GameState.Options, trump or hands directly with
 * Give, so that only one case is exercised at a time.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using B;
using D;
using H;
using Xunit;

namespace CardGame.Tests {

public class PlayTests
{
    [Fact]
    public void AComputerChooserPicksAnOpenContractAndLaysTwoCardsAside()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.PlayDeal();
            Assert.True( game.NewDeal() );
            table.Deal();
            // The second deal falls to seat 1, so a computer seat chooses and no panels are
            // offered.
            Assert.Equal( 1, game.Declarer );
            Assert.Null( table.Panels );
            int closed = 0;
            // Of seat 1's eleven contract values, exactly one is closed once it has chosen.
            for ( int value = 0; value < 11; value++ )
                if ( !table.Board.IsSet( 1, value ) ) closed++;
            Assert.Equal( 1, closed );
            Assert.Equal( GameWindow.GamePhase.Playing, game.Phase );

            // Two steps turn both talon cards up; the third takes them into seat 1's hand and lays
            // two back, leaving 10 in hand and 2 face down in the talon.
            game.Step();
            game.Step();
            Assert.True( game.Talon[0].FaceUp && game.Talon[1].FaceUp );
            game.Step();
            Assert.Equal( 10, game.i[1].Count );
            Assert.Equal( 2, game.Talon.Count );
            Assert.False( game.Talon[0].FaceUp || game.Talon[1].FaceUp );
            game.Step();
            // The tricks start with the declarer to lead; the cards laid aside stay aside.
            Assert.Equal( 1, game.g );
            Assert.Equal( 2, game.Talon.Count );
            // One more step and the leader has put a single card into d.
            game.Step();
            Assert.Single( game.d );
        }
        // West weighs its three top hearts against the hearts of a seat that holds none.
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.PlayDeal();
            Assert.True( game.NewDeal() );
            // StepUntil runs the deal until the stock is empty; the cards given afterwards fix
            // what seat 1 chooses from.
            table.StepUntil( delegate { return game.Stock.Count == 0; } );
            table.Give( game.i[0], 14, 15, 16, 17, 18, 24, 25, 26, 27, 28 );
            table.Give( game.Talon, 46, 47 );
            table.Give( game.i[1], 11, 12, 13, 21, 22, 23, 31, 32, 33, 48 );
            game.Step();
            Assert.False( table.Board.IsSet( 1, 5 ) );
        }
    }

    [Fact]
    public void TheHumanChoosesThroughThePanelAndPlayedContractsCloseForHim()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.Deal();
            Assert.Equal( 9, table.Panels[0].Controls.Count + table.Panels[1].Controls.Count );
            table.ChooseContract( "#3#22" );
            Assert.Null( table.Panels );
            // Choosing sets the static options and status text and clears value 1 in seat 0's
            // board row.
            Assert.Equal( 66, Solitaire.GameState.Options );
            Assert.Equal( "#3#22", Solitaire.GameState.StatusText );
            Assert.False( table.Board.IsSet( 0, 1 ) );
            Assert.Equal( GameWindow.GamePhase.Playing, game.Phase );

            table.PlayDeal();
            // Seats 1 and 2 choose the next two deals, so the fourth deal comes back to seat 0.
            for ( int deal = 1; deal < 3; deal++ )
            {
                Assert.True( game.NewDeal() );
                table.PlayDeal();
            }
            Assert.True( game.NewDeal() );
            table.Deal();
            int enabled = 0;
            foreach ( Control panel in table.Panels )
                foreach ( Control button in panel.Controls )
                {
                    // Every button but the contract seat 0 already played is enabled, eight of
                    // nine.
                    Assert.Equal( button.Text != "#3#22", button.Enabled );
                    if ( button.Enabled ) enabled++;
                }
            Assert.Equal( 8, enabled );
        }
    }

    [Fact]
    public void TheHumanDeclarerOfATrumpContractNamesTrumpOrPlaysForTheLowestCard()
    {
        using ( Table table = new Table() )
        {
            table.Deal();
            table.Give( table.Game.i[0], 18, 17, 16, 15, 21, 22, 31, 32, 41, 42 );
            table.ChooseContract( "#4" );
            Assert.Equal( 1, Solitaire.GameState.Options );
            // Phase is a flags enum: Bidding and Started are both set, 2 | 4, until a banner
            // button returns the game to Playing.
            Assert.Equal( GameWindow.GamePhase.Bidding | GameWindow.GamePhase.Started, table.Game.Phase );
            ( (Button) table.Banner.Controls[0] ).PerformClick();
            Assert.Null( table.Banner );
            // The longest suit, spades, holds the ace: it is named trump.
            Assert.Equal( 1, table.Game.v.A );
            // With trump named, CanFinish stays false and CardGameBase.a is set; the second block
            // shows the reverse.
            Assert.False( table.State.CanFinish );
            Assert.NotNull( CardGameBase.a );
            Assert.Equal( GameWindow.GamePhase.Playing, table.Game.Phase );
        }
        using ( Table table = new Table() )
        {
            table.Deal();
            table.ChooseContract( "#4" );
            ( (Button) table.Banner.Controls[1] ).PerformClick();
            Assert.Equal( 0, table.Game.v.A );
            Assert.True( table.State.CanFinish );
            Assert.Equal( "#12", Solitaire.GameState.StatusText );
            Assert.Null( CardGameBase.a );
            Assert.Equal( GameWindow.GamePhase.Playing, table.Game.Phase );
        }
    }

    [Fact]
    public void TheHumanLaysTwoCardsAsideAndScoringOnesAreRefused()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.Deal();
            table.Give( game.i[0], 41, 11, 12 );
            table.ChooseContract( "#3#22" );
            table.StepUntil( delegate { return game.i[0].Count == 12; } );
            // Card 41 is refused: the hand stays at 12 and the message explains why; 11 and 12 are
            // then accepted.
            game.Pick( game.i[0].X( 4, 1 ) );
            Assert.Equal( 12, game.i[0].Count );
            Assert.Equal( "#14#22", game.MessageText );
            game.Pick( game.i[0].X( 1, 1 ) );
            game.Pick( game.i[0].X( 1, 2 ) );
            Assert.Equal( 10, game.i[0].Count );
            Assert.Equal( 2, game.Talon.Count );
            Assert.Equal( "", game.MessageText );
            // Seat 0 declared, so after its discard it leads, and the two cards stay in the talon.
            game.Step();
            Assert.Equal( 0, game.g );
            Assert.Equal( 2, game.Talon.Count );
        }
    }

    [Fact]
    public void DiscardedScoringCardsAreScoredToTheSeatBeforeTheDeclarer()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.Deal();
            table.Give( game.i[0], 41, 42, 43, 44, 45, 46, 47, 48, 16, 26 );
            table.Give( game.Talon, 36, 15 );
            table.ChooseContract( "#7" );
            table.StepUntil( delegate { return game.i[0].Count == 12; } );
            // Every card scores, so any may go: the message says so.
            Assert.False( game.v.C );
            Assert.Equal( "#11", game.MessageText );
            game.Pick( game.i[0].X( 4, 1 ) );
            game.Pick( game.i[0].X( 4, 2 ) );
            game.Step();
            Assert.True( game.Talon[0].FaceUp && game.Talon[1].FaceUp );
            // Seat 2 comes before declarer 0 going round three seats, (0 - 1 + 3) % 3; it gets the
            // discards' 10 points and the counts shown.
            Assert.Equal( 10, game.Points[2] );
            Assert.Equal( 2, table.State.PairCounts[2] );
            Assert.Equal( 1, table.State.CardCounts[2] );
            // The next step moves both talon cards into Played, and seat 0 then leads.
            game.Step();
            Assert.Empty( game.Talon );
            Assert.Equal( 2, game.Played.Count );
            Assert.Equal( 0, game.g );
        }
    }

    [Fact]
    public void TheHumanMustFollowSuitTrumpAndPlayTheKingOfHearts()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            // Each block below sets Options, trump A and the trick d by hand so one rule is tested
            // at a time; every refused pick leaves the hand at 10 and sets the message.
            table.StartTricks( "#3#8" );
            table.Give( game.i[0], 11, 12, 13, 14, 15, 31, 32, 41, 42, 47 );

            // No hearts lead under the hearts contract while other suits are held.
            Solitaire.GameState.Options = 66;
            game.Pick( game.i[0].X( 4, 1 ) );
            Assert.Equal( "#13#22", game.MessageText );

            // Follow suit.
            Solitaire.GameState.Options = 65;
            game.d.Add( new Card( 1, 8 ) );
            // With 18 led, the hand holds 11 to 15, so playing 31 breaks the rule.
            game.Pick( game.i[0].X( 3, 1 ) );
            Assert.Equal( "#9#19", game.MessageText );

            // Not following under the King of Hearts contract, the King must go.
            Solitaire.GameState.Options = 96;
            game.d[0] = new Card( 2, 8 );
            // With 28 led and no suit 2 in hand, playing 31 while 47 is held is refused.
            game.Pick( game.i[0].X( 3, 1 ) );
            Assert.Equal( "#9#0", game.MessageText );

            // Void in the led suit of a trump contract: trump.
            Solitaire.GameState.Options = 1;
            game.v.A = 3;
            // Still with 28 led and suit 3 trump, 41 is refused because 31 and 32 are held.
            game.Pick( game.i[0].X( 4, 1 ) );
            Assert.Equal( "#9#21", game.MessageText );
            Assert.Equal( 10, game.i[0].Count );

            // Playing 31 is accepted: d holds two cards and g moves on to seat 1.
            game.Pick( game.i[0].X( 3, 1 ) );
            Assert.Equal( "", game.MessageText );
            Assert.Equal( 2, game.d.Count );
            Assert.Equal( 1, game.g );
            // The engine has learnt that the human holds no diamonds.
            game.i[0].Add( new Card( 2, 1 ) );
            // K(1, 0, 2) stays empty even with 21 now in hand, because the void was recorded when
            // 31 went on 28.
            Assert.Empty( table.State.Engine.K( 1, 0, 2 ) );
        }
    }

    [Fact]
    public void ComputerSeatsFollowAndTheWinnerLeadsTheNextTrick()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.StartTricks( "#3#8" );
            Point human = table.State.StatusLocation;
            // Once HumanActs returns, d[0] is seat 0's lead, and its suit is what the computer
            // seats must follow.
            Assert.True( table.HumanActs() );
            int led = game.d[0].P;
            for ( int seat = 1; seat < 3; seat++ )
            {
                bool couldFollow = game.i[seat].Q( led ) != 0;
                game.Step();
                Assert.Equal( seat + 1, game.d.Count );
                Assert.Equal( 9, game.i[seat].Count );
                Assert.Equal( couldFollow, game.d[seat].P == led );
                // The status moves on to the next seat, and back to the human after seat 2.
                Assert.Equal( seat == 2, human == table.State.StatusLocation );
            }
            // After all three plays, g is back at seat 0.
            Assert.Equal( 0, game.g );

            int winner = 0;
            for ( int index = 1; index < 3; index++ )
                if ( game.d[index].P == led && game.d[index].O > game.d[winner].O ) winner = index;
            game.Step();
            Assert.Empty( game.d );
            Assert.Equal( 3, game.Played.Count );
            Assert.Equal( winner, game.g );
            // The trick is worth 4, and all of it goes to the winner.
            Assert.Equal( 4, game.Points[winner] );
            Assert.Equal( 4, game.Points[0] + game.Points[1] + game.Points[2] );
            if ( winner != 0 )
            {
                // A winning computer seat leads at once on the next step.
                game.Step();
                Assert.Single( game.d );
                Assert.Equal( 8, game.i[winner].Count );
            }
        }
    }

    [Fact]
    public void TheTrickGoesToTheLedSuitToTrumpOrToTheLowestCard()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.StartTricks( "#3#8" );
            // Options, trump, leader, the trick, then the winner and its points.
            object[][] cases = new object[][] {
                new object[] { 65, 0, 0, new int[] { 13, 18, 47 }, 1, 4 },
                new object[] { 1, 3, 0, new int[] { 13, 18, 31 }, 2, 8 },
                new object[] { 1, 0, 1, new int[] { 13, 18, 12 }, 0, 8 }
            };
            // Trace: in case 1, 18 tops 13 in suit 1 at position 1 from leader 0, so seat 1 wins.
            // In case 2, 31 is the only trump, at position 2, so seat 2 wins. In case 3 there is
            // no trump and leader 1, so the lowest card, 12, at position 2 goes to seat (1 + 2) %
            // 3 = 0.
            foreach ( object[] trick in cases )
            {
                Solitaire.GameState.Options = (byte) (int) trick[0];
                game.v.A = (int) trick[1];
                game.g = (int) trick[2];
                foreach ( int code in (int[]) trick[3] )
                    game.d.Add( new Card( code / 10, code % 10 ) );
                int[] before = (int[]) game.Points.Clone();
                int played = game.Played.Count;
                game.Step();
                Assert.Equal( (int) trick[4], game.g );
                Assert.Equal( before[game.g] + (int) trick[5], game.Points[game.g] );
                // Each collected trick moves its three cards to Played.
                Assert.Equal( played + 3, game.Played.Count );
            }
        }
    }

    [Fact]
    public void TheBoardsLookBeforeSeatTwosDealShowsTheExpectedKindOnTheBacks()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            for ( int deal = 0; deal < 2; deal++ )
            {
                table.PlayDeal();
                Assert.True( game.NewDeal() );
            }
            // This step starts the third deal, chosen by seat 2; the pixel at half the table
            // width, 496 / 2, is Teal when the board is blocked and Maroon otherwise.
            game.Step();
            Assert.True( table.State.HintActive );
            using ( Bitmap image = new Bitmap( game.Width, game.Height ) )
            {
                game.DrawToBitmap( image, new Rectangle( Point.Empty, game.Size ) );
                Color back = image.GetPixel( 496 / 2, 50 );
                Assert.Equal( table.Board.IsBlocked ? Color.Teal.ToArgb() : Color.Maroon.ToArgb(), back.ToArgb() );
            }
        }
    }

    [Fact]
    public void ADealBooksEverySeatsPointsIntoItsContractRow()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.PlayDeal();
            Assert.Equal( 65, Solitaire.GameState.Options );
            // The 40 points match ten tricks at the 4 a trick that the trick test scored under the
            // same options.
            Assert.Equal( 40, game.Points[0] + game.Points[1] + game.Points[2] );
            for ( int seat = 0; seat < 3; seat++ )
            {
                // Each seat's points are booked negated in row 0, and rows 1 to 10 stay at zero.
                Assert.Equal( -game.Points[seat], (int) game.ScoreRows[seat][0] );
                for ( int row = 1; row < 11; row++ )
                    Assert.Equal( 0, (int) game.ScoreRows[seat][row] );
            }
            Assert.Empty( game.i[0] );
            // After the deal the hand is empty, the board is not yet complete, and the status text
            // is cleared.
            Assert.True( table.Board.IsIncomplete );
            Assert.Equal( "", Solitaire.GameState.StatusText );
        }
    }
}

}
