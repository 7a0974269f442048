/*
 * Checks the deal and the card queries it rests on. A dealt table holds each of 32 cards once,
 * with the human's hand sorted and face up. Pile's sorted insertion and per-suit lookups,
 * CardGameBase's spacing and number lists, and the rank tables DealEngine builds from a hand are
 * each checked. Cards are built from two-digit codes, suit in the tens and rank in the units, and
 * are compared back through the same code.
 */
using System;
using System.Collections;
using System.Drawing;

using B;
using D;
using Xunit;

namespace CardGame.Tests {

public class DealTests
{
    [Fact]
    public void TheWindowDealsTenCardsToEachSeatAndTwoToTheTalon()
    {
        using ( Table table = new Table() )
        {
            table.Deal();
            Solitaire game = table.Game;
            Hashtable seen = new Hashtable();
            foreach ( Pile pile in new Pile[] { game.i[0], game.i[1], game.i[2], game.Talon } )
                foreach ( Card card in pile )
                    seen[card.P * 10 + card.O] = card;
            Assert.Equal( 32, seen.Count );
            Assert.Equal( new int[] { 10, 10, 10, 2 },
                new int[] { game.i[0].Count, game.i[1].Count, game.i[2].Count, game.Talon.Count } );
            for ( int index = 0; index < 10; index++ )
            {
                Assert.True( game.i[0][index].FaceUp );
                Assert.False( game.i[1][index].FaceUp || game.i[2][index].FaceUp );
                if ( index > 0 )
                {
                    Card before = game.i[0][index - 1], card = game.i[0][index];
                    // Suits run upwards and ranks downwards inside a suit, the order Pile.MoveIn
                    // inserts in.
                    Assert.True( before.P < card.P || before.P == card.P && before.O > card.O );
                }
            }
            // The human chooses the first contract through the panels.
            Assert.NotNull( table.Panels );
        }
    }

    [Fact]
    public void PileQueriesAndSortedInsertion()
    {
        Pile stock = new Pile();
        foreach ( int code in new int[] { 45, 12, 47, 18, 33, 41 } )
            stock.Add( new Card( code / 10, code % 10 ) );
        stock.Countdown = 10;
        Pile hand = new Pile();
        while ( stock.Count > 1 )
            hand.MoveIn( ref stock, 0, true );
        hand.MoveIn( ref stock, 0, false );
        // Each MoveIn takes the stock's first card and lowers its Countdown, so six moves bring it
        // from 10 to 4; the last card goes in face down.
        Assert.Equal( 4, stock.Countdown );
        int[] order = new int[hand.Count];
        for ( int index = 0; index < hand.Count; index++ )
            order[index] = hand[index].P * 10 + hand[index].O;
        // Insertion trace: 45; 12 ahead of it; 47 ahead of 45; 18 ahead of 12; 33 between suits 1
        // and 4; 41 last.
        Assert.Equal( new int[] { 18, 12, 33, 47, 45, 41 }, order );

        Assert.Equal( 3, hand.Q( 4 ) );
        Assert.Equal( 0, hand.Q( 2 ) );
        Assert.Equal( 7, hand.X( 4 ).O );
        Assert.Equal( 1, hand.P( 4 ).O );
        Assert.Null( hand.X( 2 ) );
        Assert.Null( hand.P( 2 ) );
        Assert.Same( hand[4], hand.X( 4, 5 ) );
        Assert.Null( hand.X( 4, 6 ) );
        Assert.True( hand.O( 3, 3 ) );
        Assert.False( hand.O( 3, 4 ) );
        // The last card went in face down: only face-up cards count with true.
        Assert.True( hand.O( 4, true ) );
        Assert.True( hand.O( 4, false ) );
        hand.X( 4, 7 ).FaceUp = hand.X( 4, 5 ).FaceUp = false;
        Assert.False( hand.O( 4, true ) );
        int count = 1;
        // W adds the ranks 7 + 5 + 1 = 13 and counts three cards onto the starting 1, making 4.
        Assert.Equal( 13, hand.W( 4, ref count ) );
        Assert.Equal( 4, count );
    }

    [Fact]
    public void SpacingCentresTheTrickAndNumberListsRunFromOne()
    {
        // Both expected values split 421 into count minus one gaps: 421 / 4 = 105.25, and 421 / 9.
        Assert.Equal( 105.25f, CardGameBase.Spacing( 2, 5 ) );
        Assert.Equal( 421f / 9, CardGameBase.Spacing( 2, 10 ) );
        Assert.Equal( new object[] { 1, 2, 3 }, CardGameBase.K( 3 ).ToArray() );
        Assert.Empty( CardGameBase.K( 0 ) );
    }

    [Fact]
    public void RankTablesOfTheDealEngine()
    {
        Pile hand = new Pile();
        foreach ( int code in new int[] { 18, 13, 11, 26, 25, 38, 37, 36, 35 } )
            hand.Add( new Card( code / 10, code % 10 ) );
        Hashtable ranks = DealEngine.RanksOf( hand );
        // Ranks come back upwards whatever the hand order, and an unheld suit still gets an empty
        // list.
        Assert.Equal( new object[] { 1, 3, 8 }, ( (ArrayList) ranks[1] ).ToArray() );
        Assert.Empty( (ArrayList) ranks[4] );

        ArrayList suits = CardGameBase.K( 4 );
        ArrayList ordered = (ArrayList) suits.Clone();
        // The expected 26 is suit 3's rank sum 8 + 7 + 6 + 5; suits 1 and 2 sum to 12 and 11 and
        // suit 4 to 0, matching the order 3, 1, 2, 4.
        Assert.Equal( 26, DealEngine.SortByScore( DealEngine.SuitStrengths( ranks, suits ), ref ordered ) );
        Assert.Equal( new object[] { 3, 1, 2, 4 }, ordered.ToArray() );
        ordered = (ArrayList) suits.Clone();
        // By count: 3, 2, 4 and 0 cards.
        Assert.Equal( 4, DealEngine.SortByScore( DealEngine.SuitCounts( ranks, suits ), ref ordered ) );
        Assert.Equal( new object[] { 3, 1, 2, 4 }, ordered.ToArray() );
        Hashtable ties = new Hashtable();
        ties[1] = 2; ties[2] = 5; ties[3] = 2; ties[4] = 5;
        ordered = (ArrayList) suits.Clone();
        DealEngine.SortByScore( ties, ref ordered );
        // Equal scores keep their starting order: 2 before 4 at 5, then 1 before 3 at 2.
        Assert.Equal( new object[] { 2, 4, 1, 3 }, ordered.ToArray() );

        // Suits 1 and 3 hold an 8, giving 2; with 3 as the second argument only suit 1 is counted.
        Assert.Equal( 2, DealEngine.CountSuitsWith( ranks, 0, 8, suits ) );
        Assert.Equal( 1, DealEngine.CountSuitsWith( ranks, 3, 8, suits ) );
        // Suits 2 and 3 hold both a 6 and a 5; passing 2 leaves only suit 3.
        Assert.Equal( 2, DealEngine.CountSuitsWithBoth( ranks, 0, 6, 5, suits ) );
        Assert.Equal( 1, DealEngine.CountSuitsWithBoth( ranks, 2, 6, 5, suits ) );
        Assert.Equal( 26, DealEngine.SuitStrength( ranks, 3 ) );
        Assert.Equal( 0, DealEngine.SuitStrength( ranks, 4 ) );
        Assert.Equal( new object[] { 1, 2, 3 }, DealEngine.SuitsLeft( ranks, 4 ).ToArray() );
        Assert.Equal( new object[] { 1, 2 }, DealEngine.SuitsLeft( ranks, 2 ).ToArray() );
    }
}

}
