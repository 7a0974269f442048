using System;
using System.Collections;
using System.Drawing;

namespace B {

/// <summary>
/// a row or stack of cards; hands are kept sorted by suit, and by rank downwards within a suit
/// </summary>
public class Pile
    : ArrayList
{
    #region members

    /// <summary>
    /// number of cards the pile holds when full
    /// </summary>
    public int FullCount;

    /// <summary>
    /// countdown drawn at the shuffle and lowered with each card taken
    /// </summary>
    public int Countdown;

    private Point origin;
    private int cardsPerStep = 1;
    private float stepX, stepY;

    #endregion

    #region methods

    public new Card this[ int index ]
    {
        get { return (Card) base[index]; }
        set { base[index] = value; }
    }

    /// <summary>
    /// number of cards of the suit
    /// </summary>
    public int Q( int suit )
    {
        int count = 0;
        foreach ( Card card in this )
            if ( card.P == suit ) count++;
        return count;
    }

    /// <summary>
    /// highest card of the suit, or null
    /// </summary>
    public Card X( int suit )
    {
        Card highest = null;
        foreach ( Card card in this )
            if ( card.P == suit && ( highest == null || card.O > highest.O ) ) highest = card;
        return highest;
    }

    /// <summary>
    /// that card, or null
    /// </summary>
    public Card X( int suit, int rank )
    {
        foreach ( Card card in this )
            if ( card.P == suit && card.O == rank ) return card;
        return null;
    }

    /// <summary>
    /// lowest card of the suit, or null
    /// </summary>
    public Card P( int suit )
    {
        Card lowest = null;
        foreach ( Card card in this )
            if ( card.P == suit && ( lowest == null || card.O < lowest.O ) ) lowest = card;
        return lowest;
    }

    /// <summary>
    /// holds that card
    /// </summary>
    public bool O( int suit, int rank )
    {
        return X( suit, rank ) != null;
    }

    /// <summary>
    /// holds a card of the suit; with faceUp, only face-up cards count
    /// </summary>
    public bool O( int suit, bool faceUp )
    {
        foreach ( Card card in this )
            if ( card.P == suit && ( card.FaceUp || !faceUp ) ) return true;
        return false;
    }

    /// <summary>
    /// the weight of a suit, the sum of its ranks; its cards are counted into count
    /// </summary>
    public int W( int suit, ref int count )
    {
        int weight = 0;
        foreach ( Card card in this )
        {
            if ( card.P == suit )
            {
                weight += card.O;
                count++;
            }
        }
        return weight;
    }

    /// <summary>
    /// moves a card of another pile in, at its sorted place
    /// </summary>
    public void MoveIn( ref Pile from, int index, bool faceUp )
    {
        Card card = from[index];
        from.RemoveAt( index );
        from.Countdown--;
        card.FaceUp = faceUp;
        int place = 0;
        while ( place < Count && ( this[place].P < card.P || this[place].P == card.P && this[place].O > card.O ) )
            place++;
        Insert( place, card );
    }

    /// <summary>
    /// lays the pile out: every kind cards move on by dx and dy from origin
    /// </summary>
    public void E( Point origin, int kind, float dx, float dy )
    {
        this.origin = origin;
        cardsPerStep = kind;
        stepX = dx;
        stepY = dy;
    }

    /// <summary>
    /// location of the card at index; a row that would run off the table is closed up
    /// </summary>
    public Point Location( int index )
    {
        float dx = stepX;
        int steps = ( Count - 1 ) / cardsPerStep;
        if ( dx > 0 && steps > 0 && origin.X + dx * steps + Dimensions.a > 496 )
            dx = (float) ( 494 - origin.X - Dimensions.a ) / steps;
        int step = index / cardsPerStep;
        return new Point( origin.X + (int) ( dx * step ), origin.Y + (int) ( stepY * step ) );
    }

    #endregion
}

/// <summary>
/// one seat at the table
/// </summary>
public class PileDefinition
{
    /// <summary>
    /// name
    /// </summary>
    public string Name;

    /// <summary>
    /// short name for the score sheet and messages
    /// </summary>
    public string ShortName;

    /// <summary>
    /// playing strength, 0 to 100
    /// </summary>
    public int Strength;

    public PileDefinition( string name, string shortName, int strength )
    {
        Name = name;
        ShortName = shortName;
        Strength = strength;
    }
}

/// <summary>
/// how a card is laid aside
/// </summary>
public class MoveRequest
{
    public readonly bool FaceUp;

    public MoveRequest( bool faceUp )
    {
        FaceUp = faceUp;
    }
}

}
