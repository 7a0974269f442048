using System;
using System.Collections;

using B;
using D;
using Xunit;

namespace CardGame.Tests {

/// <summary>
/// seat 0 holds the spade ace and seven and the King of Hearts, seat 1 the spade king and the
/// club seven, seat 2 the spade eight and the diamond seven; the spade queen is played and the
/// diamond ace is laid aside by seat 0, the declarer
/// </summary>
public class EngineTests
{
    private Pile[] hands = new Pile[] { Cards( 18, 11, 47 ), Cards( 17, 31 ), Cards( 12, 21 ) };
    private PileDefinition[] seats = new PileDefinition[3];
    private Pile trick = new Pile(), played = Cards( 16 ), aside = Cards( 28 );
    private DealEngine engine = new DealEngine();

    public EngineTests()
    {
        engine.X( ref trick );
        engine.W( ref hands, ref seats );
        engine.V( 0, ref aside );
        engine.N( 0, ref played, ref seats, false );
    }

    private static Pile Cards( params int[] codes )
    {
        Pile pile = new Pile();
        foreach ( int code in codes )
            pile.Add( new Card( code / 10, code % 10 ) );
        return pile;
    }

    [Fact]
    public void TheEngineKnowsVoidsPlayedCardsAndTheCardsLaidAside()
    {
        // The played queen and the viewer's own cards are out; the others may be anywhere.
        Assert.Equal( new object[] { 7, 2 }, engine.K( 0, 1, 1 ).ToArray() );
        Assert.Equal( new object[] { 1, 8 }, ( (ArrayList) engine.A( 0, 0 )[1] ).ToArray() );
        Assert.Equal( new object[] { 1, 2, 8 }, ( (ArrayList) engine.A( 1, 2 )[1] ).ToArray() );
        // Only the declarer knows where the diamond ace is.
        Assert.Equal( new object[] { 1 }, engine.K( 0, 1, 2 ).ToArray() );
        Assert.Equal( new object[] { 8, 1 }, engine.K( 1, 0, 2 ).ToArray() );

        ArrayList alone = new ArrayList();
        engine.Q( 0, ref alone );
        Assert.Equal( new object[] { 4 }, alone.ToArray() );

        engine.W( 1, 1 );
        Assert.Empty( engine.K( 0, 1, 1 ) );
        Assert.Equal( new object[] { 7, 2 }, engine.K( 0, 2, 1 ).ToArray() );
        engine.W( 2, 1 );
        alone.Clear();
        engine.Q( 0, ref alone );
        Assert.Equal( new object[] { 1, 4 }, alone.ToArray() );

        // Laid aside in the open, the diamond ace is known to all.
        engine.N( 0, ref played, ref seats, true );
        Assert.Equal( new object[] { 1 }, engine.K( 1, 0, 2 ).ToArray() );
    }

    [Fact]
    public void TheEngineFindsTheCardsNoSeatStillToPlayCanBeat()
    {
        // Void in diamonds with spades trump: the seven can be topped by the king, the ace not;
        // seat 2's eight can be topped.
        int rank = 0;
        Assert.True( engine.P( 0, 1, 1, 2, ref rank ) );
        Assert.Equal( 8, rank );
        rank = 0;
        Assert.False( engine.P( 2, 1, 0, 2, ref rank ) );

        // The spade seven can be beaten by the king or the eight; the ace cannot.
        Assert.True( engine.S( 0, 0, 0, 1, ref rank, true ) );
        Assert.Equal( 8, rank );
        // Nothing lies above the ace.
        Assert.False( engine.S( 0, 0, 1, 1, ref rank, true ) );
        // For the lowest card: the seven stays under anything the others may hold.
        Assert.True( engine.S( 0, 0, 0, 1, ref rank, false ) );
        Assert.Equal( 1, rank );
        // A seat void in spades that may hold a trump could take the ace.
        engine.W( 1, 1 );
        rank = 0;
        Assert.False( engine.S( 0, 3, 0, 1, ref rank, true ) );
        Assert.True( engine.S( 0, 0, 0, 1, ref rank, true ) );
        // A trump already in the trick takes it too.
        engine.W( 1, 3 );
        rank = 0;
        Assert.True( engine.S( 0, 3, 0, 1, ref rank, true ) );
        trick.Add( new Card( 3, 2 ) );
        rank = 0;
        Assert.False( engine.S( 0, 3, 0, 1, ref rank, true ) );
    }
}

}
