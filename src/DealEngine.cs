using System;
using System.Collections;

using B;

namespace D {

/// <summary>
/// what the computer seats know of a deal: their own hands, the cards played, the talon and
/// the suits a seat was seen not to follow
/// </summary>
public class DealEngine
    : IDisposable
{
    #region members

    /// <summary>
    /// number of suits
    /// </summary>
    public int SuitCount = 4;

    private Pile trick;
    private Pile talon;
    private Pile played;
    private Pile[] hands;
    private bool[,] voids;
    private int declarer = -1;
    private bool talonOpen;

    #endregion

    #region registration

    /// <summary>
    /// registers the trick
    /// </summary>
    public void X( ref Pile trick )
    {
        this.trick = trick;
    }

    /// <summary>
    /// registers the hands of the seats
    /// </summary>
    public void W( ref Pile[] hands, ref PileDefinition[] seats )
    {
        this.hands = hands;
        if ( voids == null )
            voids = new bool[seats.Length, SuitCount + 1];
    }

    /// <summary>
    /// seat is void in suit
    /// </summary>
    public void W( int seat, int suit )
    {
        voids[seat, suit] = true;
    }

    /// <summary>
    /// the talon goes to the declarer
    /// </summary>
    public void V( int declarer, ref Pile talon )
    {
        this.declarer = declarer;
        this.talon = talon;
    }

    /// <summary>
    /// the exchange is over; played cards are gathered in played, and open discards are seen by all
    /// </summary>
    public void N( int declarer, ref Pile played, ref PileDefinition[] seats, bool open )
    {
        this.declarer = declarer;
        this.played = played;
        talonOpen = open;
    }

    public void Dispose()
    {
        trick = talon = played = null;
        hands = null;
        voids = null;
    }

    #endregion

    #region knowledge

    /// <summary>
    /// cards that viewer may think seat holds: those viewer cannot see, less the suits seat is void in
    /// </summary>
    private Pile Possible( int viewer, int seat )
    {
        Pile cards = new Pile();
        if ( viewer == seat )
        {
            cards.AddRange( hands[seat] );
            return cards;
        }
        for ( int other = 0; other < hands.Length; other++ )
            if ( other != viewer ) cards.AddRange( hands[other] );
        if ( talon != null && viewer != declarer && !talonOpen )
            cards.AddRange( talon );
        for ( int index = cards.Count - 1; index >= 0; index-- )
            if ( voids[seat, ( (Card) cards[index] ).P] ) cards.RemoveAt( index );
        return cards;
    }

    /// <summary>
    /// adds the suits seat holds that no other seat can still hold
    /// </summary>
    public void Q( int seat, ref ArrayList list )
    {
        for ( int suit = 1; suit <= SuitCount; suit++ )
        {
            if ( hands[seat].Q( suit ) == 0 ) continue;
            bool alone = true;
            for ( int other = 0; other < hands.Length && alone; other++ )
                if ( other != seat && K( seat, other, suit ).Count != 0 ) alone = false;
            if ( alone ) list.Add( suit );
        }
    }

    /// <summary>
    /// ranks of suit that seat thinks other can still hold, highest first
    /// </summary>
    public ArrayList K( int seat, int other, int suit )
    {
        ArrayList ranks = (ArrayList) A( seat, other )[suit];
        ranks.Reverse();
        return ranks;
    }

    /// <summary>
    /// suit to ascending ranks that viewer knows or assumes seat holds
    /// </summary>
    public Hashtable A( int viewer, int seat )
    {
        return RanksOf( Possible( viewer, seat ) );
    }

    /// <summary>
    /// finds in seat's hand the lowest card of suit above rank (with above false: the highest
    /// below it) that the seats still to play cannot beat; sets rank to it
    /// </summary>
    public bool S( int seat, int trump, int cardsInTrick, int suit, ref int rank, bool above )
    {
        if ( trump != 0 && suit != trump && trick != null && trick.Q( trump ) != 0 )
            return false;
        ArrayList own = (ArrayList) A( seat, seat )[suit];
        if ( !above ) own.Reverse();
        foreach ( int candidate in own )
        {
            if ( above ? candidate <= rank : candidate >= rank ) continue;
            bool safe = true;
            foreach ( int follower in Followers( seat, cardsInTrick ) )
            {
                ArrayList ranks = K( seat, follower, suit );
                if ( ranks.Count == 0 )
                    safe = safe && ( trump == 0 || suit == trump || K( seat, follower, trump ).Count == 0 );
                else if ( above ? (int) ranks[0] > candidate : (int) ranks[ranks.Count - 1] < candidate )
                    safe = false;
            }
            if ( safe )
            {
                rank = candidate;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// the same as S for a seat void in suit: the lowest trump above rank that no seat still to
    /// play can overtrump
    /// </summary>
    public bool P( int seat, int trump, int cardsInTrick, int suit, ref int rank )
    {
        foreach ( int candidate in (ArrayList) A( seat, seat )[trump] )
        {
            if ( candidate <= rank ) continue;
            bool safe = true;
            foreach ( int follower in Followers( seat, cardsInTrick ) )
            {
                ArrayList ranks = K( seat, follower, trump );
                if ( ranks.Count != 0 && (int) ranks[0] > candidate ) safe = false;
            }
            if ( safe )
            {
                rank = candidate;
                return true;
            }
        }
        return false;
    }

    private ArrayList Followers( int seat, int cardsInTrick )
    {
        ArrayList followers = new ArrayList();
        for ( int step = 1; step < hands.Length - cardsInTrick; step++ )
            followers.Add( ( seat + step ) % hands.Length );
        return followers;
    }

    #endregion

    #region rank tables

    private static Hashtable Empty()
    {
        Hashtable ranks = new Hashtable();
        for ( int suit = 1; suit < 5; suit++ )
            ranks[suit] = new ArrayList();
        return ranks;
    }

    /// <summary>
    /// suit to the ascending ranks the pile holds
    /// </summary>
    public static Hashtable RanksOf( Pile pile )
    {
        Hashtable ranks = Empty();
        foreach ( Card card in pile )
            ( (ArrayList) ranks[card.P] ).Add( card.O );
        foreach ( ArrayList list in ranks.Values )
            list.Sort();
        return ranks;
    }

    /// <summary>
    /// strength of each suit
    /// </summary>
    public static Hashtable SuitStrengths( Hashtable ranks, ArrayList suits )
    {
        Hashtable scores = new Hashtable();
        foreach ( int suit in suits )
            scores[suit] = SuitStrength( ranks, suit );
        return scores;
    }

    /// <summary>
    /// number of cards in each suit
    /// </summary>
    public static Hashtable SuitCounts( Hashtable ranks, ArrayList suits )
    {
        Hashtable counts = new Hashtable();
        foreach ( int suit in suits )
            counts[suit] = ( (ArrayList) ranks[suit] ).Count;
        return counts;
    }

    /// <summary>
    /// sorts ordered by score, best first (ties keep their order), and returns the best score
    /// </summary>
    public static int SortByScore( Hashtable scores, ref ArrayList ordered )
    {
        for ( int index = 1; index < ordered.Count; index++ )
        {
            object suit = ordered[index];
            int place = index;
            while ( place > 0 && (int) scores[ordered[place - 1]] < (int) scores[suit] )
            {
                ordered[place] = ordered[place - 1];
                place--;
            }
            ordered[place] = suit;
        }
        return (int) scores[ordered[0]];
    }

    /// <summary>
    /// number of suits, other than excluded, that hold rank
    /// </summary>
    public static int CountSuitsWith( Hashtable ranks, int excluded, int rank, ArrayList suits )
    {
        int count = 0;
        foreach ( int suit in suits )
            if ( suit != excluded && ( (ArrayList) ranks[suit] ).Contains( rank ) ) count++;
        return count;
    }

    /// <summary>
    /// number of suits, other than excluded, that hold both ranks
    /// </summary>
    public static int CountSuitsWithBoth( Hashtable ranks, int excluded, int first, int second, ArrayList suits )
    {
        int count = 0;
        foreach ( int suit in suits )
        {
            ArrayList list = (ArrayList) ranks[suit];
            if ( suit != excluded && list.Contains( first ) && list.Contains( second ) ) count++;
        }
        return count;
    }

    /// <summary>
    /// strength of one suit, the sum of its ranks
    /// </summary>
    public static int SuitStrength( Hashtable ranks, int suit )
    {
        int strength = 0;
        foreach ( int rank in (ArrayList) ranks[suit] )
            strength += rank;
        return strength;
    }

    /// <summary>
    /// the suits up to count that have any rank left
    /// </summary>
    public static ArrayList SuitsLeft( Hashtable ranks, int count )
    {
        ArrayList suits = new ArrayList();
        for ( int suit = 1; suit <= count; suit++ )
            if ( ( (ArrayList) ranks[suit] ).Count != 0 ) suits.Add( suit );
        return suits;
    }

    #endregion
}

}
