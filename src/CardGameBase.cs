using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using B;
using H;

namespace D {

/// <summary>
/// the table: the piles, the seats and the course of a deal, from the shuffle to the booked
/// points; the game proper derives from it and decides
/// </summary>
public abstract class CardGameBase
    : UserControl
{
    #region members

    /// <summary>
    /// trick, played cards, talon (later the declarer's discards) and stock
    /// </summary>
    protected internal Pile d = new Pile(), Played = new Pile(), Talon = new Pile(), Stock = new Pile();

    /// <summary>
    /// the hands, seat 0 is the human
    /// </summary>
    protected internal Pile[] i;

    /// <summary>
    /// the seats
    /// </summary>
    protected internal PileDefinition[] Seats;

    /// <summary>
    /// seat to play, chooser of this deal, declarer
    /// </summary>
    protected internal int g, Chooser, Declarer;

    /// <summary>
    /// points of this deal, per seat
    /// </summary>
    protected internal int[] Points;

    /// <summary>
    /// booked score rows, per seat one int per contract
    /// </summary>
    protected internal ArrayList[] ScoreRows;

    protected internal Deck o;

    protected internal GameWindow.GamePhase Phase;

    /// <summary>
    /// the message line above the bottom hand
    /// </summary>
    protected Control MessageLabel = new Label();

    /// <summary>
    /// anchor points of the side seats
    /// </summary>
    protected ArrayList Anchors = new ArrayList();

    protected internal StateBase v;

    /// <summary>
    /// null, or the trump sign drawn at the status spot
    /// </summary>
    protected internal static Image a;

    /// <summary>
    /// raised when a deal is booked
    /// </summary>
    public event EventHandler DealOver;

    private const int ContractCount = 11;
    private System.Reflection.Module module;
    private Random random = new Random();
    private Timer timer = new Timer();
    private Stage stage = Stage.Idle;
    private Control banner;
    private Color backColor = Color.Navy;

    #endregion

    #region constructor

    protected CardGameBase( PileDefinition[] definitions, int variant, System.Reflection.Module module )
    {
        this.module = module;
        Seats = definitions;
        o = new Deck( (int) ( (ArrayList) DeckSizes[0] )[variant] );
        i = new Pile[Seats.Length];
        Points = new int[Seats.Length];
        ScoreRows = new ArrayList[Seats.Length];
        for ( int seat = 0; seat < Seats.Length; seat++ )
        {
            i[seat] = new Pile();
            ScoreRows[seat] = new ArrayList( new int[ContractCount] );
        }
        // The first NewDeal moves the chooser on to seat 0.
        Chooser = Seats.Length - 1;
        Size = new Size( 496, 560 );
        BackColor = Color.Green;
        DoubleBuffered = true;
        MessageLabel.Size = new Size( 496, 16 );
        MessageLabel.ForeColor = Color.Yellow;
        MessageLabel.BackColor = Color.Transparent;
        Controls.Add( MessageLabel );
        timer.Tick += delegate { Step(); };
        MouseUp += OnTableClick;
    }

    #endregion

    #region statics

    /// <summary>
    /// spacing that spreads count cards over the table less margin on both sides
    /// </summary>
    public static float Spacing( int margin, int count )
    {
        return (float) ( 496 - 2 * margin - Dimensions.a ) / ( count - 1 );
    }

    /// <summary>
    /// a new list 1 to count
    /// </summary>
    public static ArrayList K( int count )
    {
        ArrayList list = new ArrayList();
        for ( int value = 1; value <= count; value++ )
            list.Add( value );
        return list;
    }

    /// <summary>
    /// the hidden string of that key: its table is not part of this program, so a token that names
    /// the key stands for it
    /// </summary>
    public static string W( int key )
    {
        return "#" + key;
    }

    #endregion

    #region course of a deal

    /// <summary>
    /// gathers and shuffles the cards and starts the next deal with the next chooser; false once
    /// the match is over
    /// </summary>
    public bool NewDeal()
    {
        if ( !MatchGoesOn )
            return false;
        Chooser = ( Chooser + 1 ) % Seats.Length;
        Stock.Clear();
        for ( int suit = 1; suit < 5; suit++ )
            for ( int rank = 1; rank <= o.b; rank++ )
                Stock.Add( new Card( suit, rank ) );
        for ( int index = Stock.Count - 1; index > 0; index-- )
        {
            int other = RandomNumber( index + 1 );
            Card card = Stock[index];
            Stock[index] = Stock[other];
            Stock[other] = card;
        }
        Stock.Countdown = 9 + RandomNumber( Stock.Count - 9 );
        d.Clear();
        Played.Clear();
        Talon.Clear();
        foreach ( Pile hand in i )
            hand.Clear();
        Points = new int[Seats.Length];
        v.b = false;
        v.C = true;
        a = null;
        Phase = GameWindow.GamePhase.Ready;
        MessageText = "";
        backColor = Color.Navy;
        LayoutPiles();
        LayoutControls();
        return true;
    }

    /// <summary>
    /// starts dealing, one card a tick
    /// </summary>
    protected void StartDealing()
    {
        g = Chooser;
        stage = Stage.Dealing;
        timer.Interval = 60;
        timer.Start();
        Invalidate();
    }

    /// <summary>
    /// one step of the deal; the timer calls it, and so may a caller that drives the game itself
    /// </summary>
    internal void Step()
    {
        switch ( stage )
        {
        case Stage.Dealing:
            DealFromStock();
            break;
        case Stage.Contract:
            if ( Phase == GameWindow.GamePhase.Playing )
                stage = Stage.Talon;
            break;
        case Stage.Talon:
            UpdateOrRecycle();
            break;
        case Stage.Exchange:
            while ( Talon.Count != 0 )
                i[Declarer].MoveIn( ref Talon, 0, HumanDeclares );
            stage = Stage.Recycle;
            ComputeValidMoves();
            Invalidate();
            break;
        case Stage.Recycle:
            if ( v.b )
                UpdateOrRecycle();
            else
                RecycleWaste();
            break;
        case Stage.Tricks:
            if ( d.Count == TrickSize )
            {
                AutoMoveStep();
            }
            else if ( g != 0 )
            {
                if ( d.Count == 0 )
                {
                    AutoPlaceCard();
                    if ( d.Count == 0 )
                        AutoPlaceCardSearch( true );
                }
                else
                {
                    HandleTap();
                }
                g++;
                NextSeat();
            }
            break;
        }
    }

    /// <summary>
    /// the stock is dealt out: the contract is chosen next
    /// </summary>
    protected virtual void DealFromStock()
    {
        timer.Interval = 700;
        stage = Stage.Contract;
        InitializeGame();
    }

    /// <summary>
    /// shows the talon; it goes into the declarer's hand on the next step
    /// </summary>
    protected virtual void UpdateOrRecycle()
    {
        TurnFaceUp( ref Talon );
        stage = Stage.Exchange;
        Invalidate();
    }

    /// <summary>
    /// the human declarer lays two cards aside by clicking them
    /// </summary>
    protected virtual void ComputeValidMoves()
    {
        stage = Stage.Discard;
    }

    /// <summary>
    /// starts the tricks; the declarer leads
    /// </summary>
    protected virtual void InitializeGame()
    {
        stage = Stage.Tricks;
        g = Declarer;
        HandleActivation( this, EventArgs.Empty );
    }

    /// <summary>
    /// gives the full trick to the highest trump, or else to the highest card of the led suit
    /// </summary>
    protected virtual void AutoMoveStep()
    {
        int winner = 0;
        for ( int index = 1; index < d.Count; index++ )
        {
            bool trumps = v.A != 0 && d[index].P == v.A && d[winner].P != v.A;
            if ( trumps || d[index].P == d[winner].P && d[index].O > d[winner].O )
                winner = index;
        }
        g = ( g + winner ) % Seats.Length;
        ClearPendingMove();
    }

    /// <summary>
    /// gathers the trick to the played cards; the winner g leads next, unless the deal is over
    /// </summary>
    protected virtual void ClearPendingMove()
    {
        foreach ( Card card in d )
        {
            card.FaceUp = false;
            Played.Add( card );
        }
        d.Clear();
        if ( !ResetDealState() )
            HandleActivation( this, EventArgs.Empty );
    }

    /// <summary>
    /// the deal is over and booked: stops and tells the window
    /// </summary>
    protected virtual bool ResetDealState()
    {
        stage = Stage.Over;
        timer.Stop();
        if ( DealOver != null )
            DealOver( this, EventArgs.Empty );
        return true;
    }

    /// <summary>
    /// wraps g, moved on by a card played, and moves the status to that seat
    /// </summary>
    private void NextSeat()
    {
        if ( g == SeatCount ) g = 0;
        HandleActivation( this, EventArgs.Empty );
    }

    #endregion

    #region the human's moves

    private void OnTableClick( object sender, MouseEventArgs args )
    {
        Pile hand = i[0];
        for ( int index = hand.Count - 1; index >= 0; index-- )
        {
            if ( new Rectangle( hand.Location( index ), new Size( Dimensions.a, Dimensions.b ) ).Contains( args.Location ) )
            {
                Pick( hand[index] );
                return;
            }
        }
    }

    /// <summary>
    /// the human picked a card of the bottom hand: a discard, or a card for the trick
    /// </summary>
    internal void Pick( Card card )
    {
        if ( stage == Stage.Discard )
        {
            MessageText = "";
            if ( !IsPickUpAllowed( card ) )
                return;
            LayAside( card, new MoveRequest( false ) );
            if ( Talon.Count == 2 )
                stage = Stage.Recycle;
        }
        else if ( stage == Stage.Tricks && g == 0 && d.Count < TrickSize )
        {
            MessageText = "";
            if ( !CanAcceptCard( card ) )
                return;
            PlayCard( card, ref i[0] );
            CompleteSelection();
            NextSeat();
        }
    }

    /// <summary>
    /// follow suit, and trump when void in a trump contract
    /// </summary>
    protected virtual bool CanAcceptCard( Card card )
    {
        if ( d.Count == 0 || card.P == d[0].P )
            return true;
        if ( MustFollow( d[0].P ) )
            return false;
        return v.A == 0 || card.P == v.A || !MustFollow( v.A );
    }

    /// <summary>
    /// true, with a message, when the human holds the suit and so must follow it
    /// </summary>
    protected bool MustFollow( int suit )
    {
        if ( i[0].Q( suit ) == 0 )
            return false;
        MessageText = W( 9 ) + W( 18 + suit );
        return true;
    }

    #endregion

    #region helpers of the game

    /// <summary>
    /// random number 0 to count - 1
    /// </summary>
    protected int RandomNumber( int count )
    {
        return random.Next( count );
    }

    /// <summary>
    /// plays the card from the hand into the trick
    /// </summary>
    protected void PlayCard( Card card, ref Pile hand )
    {
        hand.Remove( card );
        card.FaceUp = true;
        d.Add( card );
        Invalidate();
    }

    /// <summary>
    /// turns the pile face up
    /// </summary>
    protected void TurnFaceUp( ref Pile pile )
    {
        foreach ( Card card in pile )
            card.FaceUp = true;
    }

    /// <summary>
    /// booked score of a seat in a row
    /// </summary>
    protected int BookedScore( int seat, int row )
    {
        return (int) ScoreRows[seat][row];
    }

    /// <summary>
    /// lays a card of the declarer aside into Talon
    /// </summary>
    protected void LayAside( Card card, MoveRequest request )
    {
        Talon.MoveIn( ref i[Declarer], i[Declarer].IndexOf( card ), request.FaceUp );
        Invalidate();
    }

    /// <summary>
    /// the lowest (or the highest) card of the suit in the pile, or null
    /// </summary>
    protected Card LowestOrHighest( ref Pile pile, int suit, bool lowest )
    {
        return lowest ? pile.P( suit ) : pile.X( suit );
    }

    /// <summary>
    /// plays g's card of that suit and rank when g holds it and the engine's view of the trick
    /// (won for sure, or not) is the wanted one
    /// </summary>
    protected bool TryPlay( int suit, int rank, bool win, ref DealEngine engine )
    {
        Card card = i[g].X( suit, rank );
        if ( card == null )
            return false;
        int above = rank - 1;
        bool wins = engine.S( g, v.A, d.Count, suit, ref above, true ) && above == rank;
        if ( wins != win )
            return false;
        PlayCard( card, ref i[g] );
        return true;
    }

    /// <summary>
    /// the seat's longest suit, or with longest false the shortest it holds
    /// </summary>
    protected int SuitByLength( int seat, bool longest )
    {
        int chosen = 0, chosenCount = 0;
        for ( int suit = 1; suit < 5; suit++ )
        {
            int count = i[seat].Q( suit );
            if ( longest ? count > chosenCount : count != 0 && ( chosen == 0 || count < chosenCount ) )
            {
                chosen = suit;
                chosenCount = count;
            }
        }
        return chosen;
    }

    /// <summary>
    /// keeps a declarer with trumps from laying aside its aces while other candidates are left
    /// </summary>
    protected void KeepAces( ref Hashtable ranks )
    {
        int count = 0;
        foreach ( ArrayList list in ranks.Values )
            count += list.Count;
        for ( int suit = 1; suit < 5 && count > 2; suit++ )
        {
            if ( ( (ArrayList) ranks[suit] ).Contains( o.b ) )
            {
                ( (ArrayList) ranks[suit] ).Remove( o.b );
                count--;
            }
        }
    }

    /// <summary>
    /// the kind of contract expected before a deal: the card backs show it
    /// </summary>
    protected void ShowExpectedContract( bool positive )
    {
        backColor = positive ? Color.Teal : Color.Maroon;
    }

    /// <summary>
    /// the human declarer (seat 0)
    /// </summary>
    protected bool HumanDeclares
    {
        get { return Declarer == 0; }
    }

    /// <summary>
    /// where the stock lies
    /// </summary>
    protected Point StockLocation
    {
        get { return new Point( 496 - Dimensions.a >> 1, 2 ); }
    }

    /// <summary>
    /// the message to the player
    /// </summary>
    protected internal string MessageText
    {
        get { return MessageLabel.Text; }
        set { MessageLabel.Text = value; }
    }

    #endregion

    #region painting

    /// <summary>
    /// a banner over the table for the human declarer of a trump contract: the sign of the longest
    /// suit names it trump, the other button plays without trump
    /// </summary>
    protected void OpenBanner( Point location, Size size, Color border, Color fill )
    {
        banner = new Panel();
        banner.Location = location;
        banner.Size = size;
        banner.BackColor = border;
        int width = size.Width / 2 - 6;
        Control trump = HandRenderer.CreateButton( "", true, width );
        trump.Size = new Size( width, size.Height - 8 );
        trump.Location = new Point( 4, 4 );
        trump.BackColor = fill;
        ( (Button) trump ).Image = GameWindow.DisplayManager.SuitSign( SuitByLength( Chooser, true ), fill );
        trump.Click += delegate { CloseBanner(); RefreshAll(); };
        Control lowest = HandRenderer.CreateButton( W( 12 ), true, width );
        lowest.Size = trump.Size;
        lowest.Location = new Point( size.Width - width - 4, 4 );
        lowest.BackColor = fill;
        lowest.ForeColor = Card.ColorOf( Card.Part.Text );
        lowest.Click += delegate { CloseBanner(); };
        lowest.Click += HandleActivation;
        banner.Controls.Add( trump );
        banner.Controls.Add( lowest );
        Controls.Add( banner );
    }

    private void CloseBanner()
    {
        banner.Dispose();
        banner = null;
    }

    /// <summary>
    /// the table: the piles and the trump sign
    /// </summary>
    protected void PaintTable( PaintEventArgs args )
    {
        Graphics graphics = args.Graphics;
        DrawPile( graphics, Stock );
        DrawPile( graphics, Talon );
        foreach ( Pile hand in i )
            DrawPile( graphics, hand );
        DrawPile( graphics, d );
        if ( a != null )
            graphics.DrawImage( a, v.X );
    }

    /// <summary>
    /// each seat's won piles, face down from origins on by offsets
    /// </summary>
    protected void PaintWonPiles( int[] counts, Point[] origins, Point[] offsets, Graphics graphics )
    {
        for ( int seat = 0; seat < counts.Length; seat++ )
        {
            Point location = origins[seat];
            for ( int pile = 0; pile < counts[seat]; pile++ )
            {
                DrawBack( graphics, location );
                location.Offset( offsets[seat] );
            }
        }
    }

    private void DrawPile( Graphics graphics, Pile pile )
    {
        for ( int index = 0; index < pile.Count; index++ )
        {
            Point location = pile.Location( index );
            if ( pile[index].FaceUp )
            {
                using ( Bitmap face = pile[index].Face )
                    graphics.DrawImage( face, location );
            }
            else
            {
                DrawBack( graphics, location );
            }
        }
    }

    private void DrawBack( Graphics graphics, Point location )
    {
        Rectangle box = new Rectangle( location, new Size( Dimensions.a - 1, Dimensions.b - 1 ) );
        using ( SolidBrush brush = new SolidBrush( backColor ) )
            graphics.FillRectangle( brush, box );
        graphics.DrawRectangle( Pens.White, box );
        box.Inflate( -5, -5 );
        graphics.DrawRectangle( Pens.Silver, box );
    }

    protected override void Dispose( bool disposing )
    {
        if ( disposing )
            ReleaseResources();
        base.Dispose( disposing );
    }

    #endregion

    #region overridables

    /// <summary>
    /// stops the game
    /// </summary>
    protected virtual void ReleaseResources()
    {
        timer.Stop();
        timer.Dispose();
    }

    /// <summary>
    /// the stock at its spot
    /// </summary>
    protected virtual void LayoutPiles()
    {
        Stock.E( StockLocation, 4, 1f, 1f );
    }

    /// <summary>
    /// the message line across the table
    /// </summary>
    protected virtual void LayoutControls()
    {
        MessageLabel.Width = Width;
        MessageLabel.BringToFront();
    }

    protected virtual void UpdateStatusText()
    {
        Invalidate();
    }

    /// <summary>
    /// the score sheet; the base has nothing under it
    /// </summary>
    public virtual void PaintBackground( Graphics graphics )
    {
    }

    public abstract void PaintBoard( Graphics graphics );
    protected abstract void AutoPlaceCard();
    protected abstract void AutoPlaceCardSearch( bool force );
    protected abstract void HandleTap();
    protected abstract void CompleteSelection();
    protected abstract void RecycleWaste();
    protected abstract void RefreshAll();
    protected abstract void SelectAutoSource();
    protected abstract void HandleActivation( object sender, EventArgs args );
    protected abstract bool IsPickUpAllowed( Card card );
    protected abstract object CombineBytes( object first, object second );
    protected abstract bool MatchGoesOn { get; }
    protected abstract ArrayList DeckSizes { get; }
    protected abstract int TrickSize { get; }
    protected abstract int SeatCount { get; }

    #endregion

    #region enumerations

    /// <summary>
    /// numbers of the deck
    /// </summary>
    public sealed class Deck
    {
        /// <summary>
        /// cards in the deck, ranks per suit, and the ranks of king, queen and jack
        /// </summary>
        public readonly int a, b, c, d, e;

        public Deck( int cards )
        {
            a = cards;
            b = cards / 4;
            c = b - 1;
            d = b - 2;
            e = b - 3;
        }
    }

    /// <summary>
    /// what the game keeps of a deal besides the piles
    /// </summary>
    public class StateBase
    {
        /// <summary>
        /// trump suit, 0 for none
        /// </summary>
        public int A;

        /// <summary>
        /// the declarer may lay aside only cards that score nothing
        /// </summary>
        public bool C;

        /// <summary>
        /// the status and trump-sign spot, the stock spot, a score-sheet spot
        /// </summary>
        public Point X, Y, a;

        /// <summary>
        /// toggles while dealing, and marks the second step of the talon's recycling
        /// </summary>
        public bool b;

        private int signSuit;
        private Image sign;

        /// <summary>
        /// the trump sign, null without trump
        /// </summary>
        public Image B
        {
            get
            {
                if ( A == 0 )
                    return null;
                if ( signSuit != A )
                {
                    if ( sign != null )
                        sign.Dispose();
                    sign = GameWindow.DisplayManager.SuitSign( A, Color.White );
                    signSuit = A;
                }
                return sign;
            }
        }
    }

    private enum Stage
    {
        Idle,
        Dealing,
        Contract,
        Talon,
        Exchange,
        Recycle,
        Discard,
        Tricks,
        Over
    }

    #endregion
}

}
