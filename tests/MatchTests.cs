/*
 * Plays a full match of 33 deals while the choosing seat rotates through the three seats. It then
 * checks that no further deal starts and that the rendered score view marks seat 0's result in the
 * matching colour.
 */
using System;
using System.Collections;
using System.Drawing;

using B;
using CardGame;
using D;
using Xunit;

namespace CardGame.Tests {

public class MatchTests
{
    [Fact]
    public void AWholeMatchPlaysThirtyThreeDealsAndEnds()
    {
        using ( Table table = new Table() )
        {
            for ( int deal = 0; deal < 33; deal++ )
            {
                if ( deal > 0 )
                    Assert.True( table.Game.NewDeal() );
                Assert.Equal( deal % 3, table.Game.Chooser );
                table.PlayDeal();
            }
            Assert.False( table.Game.NewDeal() );
            Assert.False( table.Board.IsIncomplete );
            // The result under the sheet: won with a positive total for seat 0, else lost.
            Rectangle result = new Rectangle( 10, 338, 446, 14 );
            for ( int flip = 0; flip < 2; flip++ )
            {
                int total = 0;
                foreach ( int score in table.Game.ScoreRows[0] )
                    total += score;
                using ( Bitmap sheet = table.Window.RenderScores() )
                {
                    Assert.True( table.State.IsAnimating );
                    Assert.Equal( total > 0, ScoreTests.Has( sheet, result, ScoreTests.Khaki ) );
                    Assert.Equal( total <= 0, ScoreTests.Has( sheet, result, ScoreTests.Salmon ) );
                }
                // Resetting the first entry makes the total 0 when it was positive and 1
                // otherwise, so the second pass checks the opposite result.
                table.Game.ScoreRows[0][0] = (int) table.Game.ScoreRows[0][0] - total + ( total > 0 ? 0 : 1 );
            }
        }
    }
}

}
