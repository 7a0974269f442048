using System;
using System.Collections;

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
                Assert.Equal( deal % 3, table.Game.h );
                table.PlayDeal();
            }
            Assert.False( table.Game.NewDeal() );
            Assert.False( table.Board.IsIncomplete );
            table.Window.RenderScores().Dispose();
            Assert.True( table.State.IsAnimating );
        }
    }
}

}
