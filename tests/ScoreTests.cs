/*
 * Checks two things, driving the game through the Table helper one step at a time rather than by
 * its timer. The first is that the rendered score sheet colours each seat's cells by the sign of
 * its score. The second is that scoring a trick raises the per-seat counters and draws the taken
 * card over the taker's pile. Both tests share the static Solitaire.GameState.Options, which the
 * Table constructor resets to 0. The tests only pass because they do not run in parallel.
 */
using System;
using System.Drawing;

using B;
using Xunit;

namespace CardGame.Tests {

public class ScoreTests
{
    /// <summary>
    /// a score cell of the sheet: the seat's column, inside its lines, in the row starting at top
    /// </summary>
    internal static Rectangle Cell( int seat, int top )
    {
        // Seat columns are 149 pixels apart and 140 wide, so for seat 1 with top 172 the cell
        // spans x 187 to 326 and y 173 to 183.
        return new Rectangle( 38 + 149 * seat, top + 1, 140, 11 );
    }

    internal static bool Has( Bitmap image, Rectangle area, Predicate<Color> wanted )
    {
        // Scans column by column and returns at the first matching pixel, so an empty area yields
        // false.
        for ( int x = area.Left; x < area.Right; x++ )
            for ( int y = area.Top; y < area.Bottom; y++ )
                if ( wanted( image.GetPixel( x, y ) ) ) return true;
        return false;
    }

    /// <summary>
    /// Only red is tested, so white and salmon pixels also count as light.
    /// </summary>
    internal static bool Light( Color pixel ) { return pixel.R > 150; }
    internal static bool White( Color pixel ) { return pixel.R > 200 && pixel.G > 220 && pixel.B > 200; }
    /// <summary>
    /// Salmon needs green below 190 and White needs it above 220, so no pixel matches both.
    /// </summary>
    internal static bool Salmon( Color pixel ) { return pixel.R > 200 && pixel.G < 190; }
    internal static bool Khaki( Color pixel ) { return pixel.R > 200 && pixel.G > 200 && pixel.B < 180; }

    [Fact]
    public void TheSheetShowsTheBookedRowAndTotalsInColourBySign()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.Deal();
            table.ChooseContract( "#5" );
            table.PlayDeal();
            Assert.Equal( 63, Solitaire.GameState.Options );
            using ( Bitmap sheet = table.Window.RenderScores() )
            {
                for ( int seat = 0; seat < 3; seat++ )
                {
                    int score = (int) game.ScoreRows[seat][10];
                    Assert.Equal( game.Points[seat], score );
                    // Row 11 holds the score, row 1 is blank, and the first block's total is zero.
                    Assert.Equal( score != 0, Has( sheet, Cell( seat, 172 ), Light ) );
                    Assert.False( Has( sheet, Cell( seat, 26 ), Light ) );
                    Assert.True( Has( sheet, Cell( seat, 117 ), Salmon ) );
                    // For each seat, exactly one colour is expected in the total cell: white for a
                    // positive score, salmon for zero or below.
                    Assert.Equal( score > 0, Has( sheet, Cell( seat, 185 ), White ) );
                    Assert.Equal( score <= 0, Has( sheet, Cell( seat, 185 ), Salmon ) );
                }
            }
            Assert.False( table.State.IsAnimating );
        }
    }

    [Fact]
    public void ScoreTrickRaisesTheCountersAndTheKingOfHeartsLiesOverItsTakersPile()
    {
        using ( Table table = new Table() )
        {
            Solitaire game = table.Game;
            table.StartTricks( "#3#8" );
            // Set after StartTricks because the Table constructor reset it to 0.
            Solitaire.GameState.Options = 127;
            for ( int card = 0; card < 26; card++ )
                game.Played.Add( new Card( 1, 1 ) );
            game.g = 0;
            // Each code splits as suit * 10 + rank, so 47 gives suit 4 rank 7 and 15 gives suit 1
            // rank 5.
            foreach ( int code in new int[] { 47, 46, 15 } )
                game.d.Add( new Card( code / 10, code % 10 ) );
            // One step scores the three cards now in the trick.
            game.Step();
            // A trick 4, a last trick 20, the King of Hearts 40, two hearts 10, a queen and a jack 20.
            Assert.Equal( new int[] { 94, 0, 0 }, game.Points );
            Solitaire.GameState state = table.State;
            Assert.Equal( new int[] { 1, 0, 0 }, state.CardCounts );
            Assert.Equal( new int[] { 2, 0, 0 }, state.PairCounts );
            Assert.Equal( new int[] { 1, 0, 0 }, state.StraightCounts );
            Assert.Equal( new int[] { 1, 0, 0 }, state.FlushCounts );
            Assert.Equal( new int[] { 1, 0, 0 }, state.TripleCounts );
            Assert.Equal( 0, state.AceColumn );

            foreach ( int code in new int[] { 12, 18, 21 } )
                game.d.Add( new Card( code / 10, code % 10 ) );
            game.Step();
            // The second trick moves g from 0 to 1 and raises only seat 1's card count.
            Assert.Equal( 1, game.g );
            Assert.Equal( new int[] { 1, 1, 0 }, state.CardCounts );
            using ( Bitmap board = table.Window.RenderScores() )
            {
                // The row is measured up from the window's bottom edge, less the name font's
                // height and Dimensions.b.
                int top = game.Height - 4 - ResourceCache.NameFont.Height - Dimensions.b + 30;
                Assert.True( Has( board, new Rectangle( 50, top, 40, 20 ), Light ) );
                Assert.False( Has( board, new Rectangle( 222, top, 40, 20 ), Light ) );
            }
        }
    }
}

}
