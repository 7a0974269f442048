/*
 * Plays a three-seat trick game on top of CardGameBase. It places the piles, lets the computer
 * bid, set v.A and lay aside two cards, picks computer cards for following and leading, scores
 * each pile handed to ScoreTrick, and paints the score sheet and per-seat counters. Rule variants
 * are GameOption bits in the static GameState.Options byte, and most branches test them through
 * HasOption. State casts v to GameState, which holds the DealEngine, the board controller, the
 * per-seat counters and the status box that these methods share. HandleTap and AutoPlaceCardSearch
 * end in PlayCard, ClearPendingMove and RecycleWaste feed ScoreTrick, and ResetDealState books
 * Points into ScoreRows once i[0].Count is 0.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using B;
using D;
using H;

namespace CardGame {

/// <summary>
/// game proper
/// </summary>
public class Solitaire
    : CardGameBase
{

    #region members

    /// <summary>
    /// Casts v to GameState on every read, so every member that goes through State needs v to hold
    /// a GameState; any other type throws InvalidCastException.
    /// </summary>
    private GameState State { get { return (GameState) v; } }

    #endregion

    #region constructor/destructor

    /// <summary>
    /// Hands every argument to the CardGameBase constructor and sets nothing of its own; GameState
    /// is reached later only through v.
    /// </summary>
    public Solitaire( PileDefinition[] definitions, int variant, System.Reflection.Module module ) : base( definitions, variant, module ) { }

    #endregion

    #region methods

    /// <summary>
    /// In a trump contract with no selection, it settles the cards in d itself and skips the base
    /// step; in every other case base.AutoMoveStep runs unchanged.
    /// </summary>
    protected override void AutoMoveStep()
    {
        if ( State.IsTrumpContract && !State.HasSelection )
        {
            int winner = 0;
            // winner is an index into d and starts at 0. A later card replaces it only when its P
            // equals winner's P and its O is not higher. Example: d holding P/O pairs (2,5),
            // (2,3), (1,1) gives winner 1, because 5 >= 3 and the third card's P differs.
            for ( int index = 1; index < Seats.Length; index++ )
            {
                if ( d[winner].P != d[index].P || d[winner].O >= d[index].O )
                {
                    if ( d[winner].P == d[index].P )
                        winner = index;
                }
            }
            // g moves forward by winner seats, wrapping at Seats.Length, before ClearPendingMove
            // scores d for g.
            for ( ; winner != 0; winner-- )
            {
                if ( ( g = g + 1 ) == Seats.Length ) g = 0;
            }
            ClearPendingMove();
            return;
        }
        base.AutoMoveStep();
    }

    /// <summary>
    /// renders score rows
    /// </summary>
    private void DrawScoreRows(
        int               first,
        int               last,
        ref int           top,
        int               columnWidth,
        CardPainter       painter,
        ref Rectangle     cell
    ) {
        // Each pass draws one row: its 1-based number at x 6, then, for rows already booked, each
        // seat's score at left + 9, with left starting at 25 and growing by columnWidth. top is
        // shared with the caller by ref and grows by cell.Height per row, so the caller can go on
        // below the block.
        int left = 0;
        int player, score;
        int total;
        while ( first < last )
        {
            left = 25;
            first++;
            painter.DrawText(
                first.ToString(),
                Card.ColorOf( Card.Part.Text ),
                Metrics.i,
                new Rectangle( 6, top, left, cell.Height )
            );
            // Scores are drawn only for rows already booked in ScoreRows[0]. Later rows show just their
            // number.
            if ( first <= ScoreRows[0].Count )
            {
                for ( player = 0; player < this.Seats.Length; player++ )
                {
                    cell.Location = new Point( left + 9, top );
                    // BookedScore takes the 0-based row, hence first - 1 after the increment;
                    // Math.Abs drops the sign, and a zero score leaves the cell empty.
                    score = Math.Abs( base.BookedScore( player, first - 1 ) );
                    if ( score != 0 )
                        painter.DrawText( score.ToString(), Card.ColorOf( Card.Part.Border ), Metrics.i, cell );
                    left += columnWidth;
                }
            }
            top = top + cell.Height;
        }
        // IsAnimating is set only when this block ends at BoardController.Capacity and MatchGoesOn
        // is false. For PaintBackground's first block last is 7, so it is true there only if
        // Capacity is 7.
        State.IsAnimating = last == State.BoardController.Capacity && !MatchGoesOn;
        // total comes back as seat 0's sum, because DrawTotals walks the seats from the last down
        // to 0 and resets total for each one.
        DrawTotals( columnWidth, out total, cell, top, painter, last );
        if ( State.IsAnimating )
        {
            // The result line uses a fixed 446-wide rectangle at (10, 338), Metrics.i height plus
            // 2 tall; cell is a ref, so the caller's rectangle changes too.
            cell.Size = new Size( 446, Metrics.i.Height + 2 );
            cell.Location = new Point( 10, 338 );
            // A positive seat-0 total maps to 0 and a zero or negative one to 1 before DrawResult
            // receives it.
            total = total > 0 ? 0 : 1;
            HandRenderer.DrawResult( painter, total, cell );
        }
    }

    /// <summary>
    /// Runs SelectAutoSource so v.A is recomputed, then HandleActivation as if an event had fired,
    /// with a null sender and EventArgs.Empty.
    /// </summary>
    protected override void RefreshAll()
    {
        SelectAutoSource();
        HandleActivation( null, EventArgs.Empty );
    }

    protected override void LayoutControls()
    {
        // Resets v.A and v.X and clears IsHidden before any pile is placed; PlaceStatusBox writes
        // v.X again later.
        v.A = 0;
        v.X = Point.Empty;
        State.IsHidden = false;
        int offset = (int) CardGameBase.Spacing( 2, 5 );
        // Subtraction binds tighter than >>, so this is (Height - MessageLabel.Height) / 2 minus
        // Dimensions.b.
        int sideTop = ( this.Height - this.MessageLabel.Height >> 1 ) - Dimensions.b;
        // i[1] goes to the left edge and the last pile of i to the right edge, both at sideTop;
        // the right one gets -2f where the left gets 2f, mirroring them.
        i[1].E( new Point( 2, sideTop ), 2, 2f, 0f );
        i[Seats.Length - 1].E(
            new Point( 496 - Dimensions.a - 2, sideTop ),
            2, -2f, 0f
        );
        // The shift applies to the whole sum, so x is 496 - 2 * (2 + Dimensions.a) and the step
        // handed to E is 2 + Dimensions.a. Example: Dimensions.a 71 gives x 350 and step 73.
        Talon.E(
            new Point( 496 - ( 2 + Dimensions.a << 1 ), 2 ),
            1, (float) ( 2 + Dimensions.a ), 0f
        );
        // i[0] sits Dimensions.b + 2 above the bottom; its step is Spacing(2, o.a / Seats.Length)
        // cast to int, and o.a / Seats.Length is an integer division.
        i[0].E(
            new Point( 2, this.Height - Dimensions.b - 2 ),
            1, (int) CardGameBase.Spacing( 2, o.a / Seats.Length ), 0f
        );
        base.LayoutControls();
        // The sum is shifted, so d's y is the midpoint between sideTop and i[0]'s top, (sideTop +
        // Height - Dimensions.b - 2) / 2; offset gives both its x beyond 2 and its step.
        d.E(
            new Point( 2 + offset, sideTop + this.Height - Dimensions.b - 2 >> 1 ),
            1, (float) offset, 0f
        );
        // StockLocation is kept in State.Y before StartDealing; ResetDealState clears State.Y once
        // scores are booked.
        State.Y = StockLocation;
        base.StartDealing();
    }

    /// <summary>
    /// ScoreTrick reads d and seat g, so it runs before the base step; AutoMoveStep depends on this
    /// by moving g first.
    /// </summary>
    protected override void ClearPendingMove()
    {
        ScoreTrick( ref d, g );
        base.ClearPendingMove();
    }

    /// <summary>
    /// When d.Count is anything but 1, up to two Engine.W(0, …) calls are made: firstSuit when the
    /// last card's P differs from it, and v.A when a selection exists and the last P isn't v.A.
    /// With one card in d MarkVoidSuits runs instead. g then grows by one with no wrap here.
    /// </summary>
    protected override void CompleteSelection()
    {
        if ( d.Count != 1 )
        {
            int firstSuit = d[0].P;
            int lastSuit = d[d.Count - 1].P;
            if ( firstSuit != lastSuit )
                State.Engine.W( 0, firstSuit );
            if ( State.HasSelection && lastSuit != v.A )
                State.Engine.W( 0, v.A );
        }
        else
        {
            MarkVoidSuits();
        }
        g++;
    }

    /// <summary>
    /// Refuses a card whose P is 4 as the first card in d when HasSpecialSuitRule holds and
    /// i[0].Q(4) differs from i[0].Count, setting MessageText from W(13) and the board prefix
    /// before returning.
    /// </summary>
    protected override bool CanAcceptCard( Card card )
    {
        if (
            d.Count == 0 &&
            card.P == 4 &&
            i[0].Q( 4 ) != i[0].Count &&
            HasSpecialSuitRule
        ) {
            MessageText = W( 13 ) + State.BoardController.Prefix;
            return false;
        }
        // Under Sound the led suit must be followed unless MustFollow(suit) allows otherwise. A player
        // holding the o.c card of suit 4 must play that card when not following. This branch
        // decides alone; the base check is not consulted.
        if ( d.Count > 0 && HasOption( GameOption.Sound ) )
        {
            int suit = d[0].P;
            if ( suit != card.P )
            {
                if ( MustFollow( suit ) )
                    return false;

                // A null special lets the card through; otherwise only a card equal to special
                // passes, and any other sets MessageText from W(9) and W(0).
                Card special = i[0].X( 4, o.c );
                if ( special != null && !card.Equals( special ) )
                {
                    MessageText = W( 9 ) + W( 0 );
                    return false;
                }
            }
            return true;
        }
        // Reached when d is empty or Sound is off, for any card the first check didn't refuse.
        return base.CanAcceptCard( card );
    }

    /// <summary>
    /// The base text is built first; CanFinish then becomes the inverse of HasSelection, and the
    /// static StatusText is W(12) only when CanFinish is true. IsHidden is set last.
    /// </summary>
    protected override void UpdateStatusText()
    {
        base.UpdateStatusText();
        State.CanFinish = !State.HasSelection;
        GameState.StatusText = State.CanFinish ? W( 12 ) : "";
        State.IsHidden = true;
    }

    /// <summary>
    /// With Stock empty, ResetCounts gives fresh per-seat counters and AceColumn 4 before the base
    /// deal. Otherwise each call flips v.b and makes one AdvanceDeal step.
    /// </summary>
    protected override void DealFromStock()
    {
        if ( Stock.Count == 0 )
        {
            State.ResetCounts( Seats.Length );
            base.DealFromStock();
            return;
        }
        v.b = !v.b;
        AdvanceDeal();
    }

    /// <summary>
    /// paints trick counters and bonuses under the players
    /// </summary>
    public override void PaintBoard( Graphics graphics )
    {
        // The free height below Dimensions.ScoreSheet, less ten Dimensions.b and one text line, is shared
        // over nine steps, and Dimensions.b is added back to each step.
        int step = ( this.Height - Dimensions.ScoreSheet.Bottom - 20 - 10 * Dimensions.b - ResourceCache.NameFont.Height ) / 9
                   + Dimensions.b;
        int left = 40;
        // spacing is the x distance between seat columns, which all start from left 40.
        int spacing = (int) CardGameBase.Spacing( left, this.Seats.Length );
        // Any exception below ends painting silently; the empty catch drops it.
        try
        {
            Rectangle nameBox = new Rectangle( 0, 0, Dimensions.a, ResourceCache.NameFont.Height );
            Point[] origins = new Point[this.Seats.Length];
            Point[] offsets = new Point[this.Seats.Length];
            SolidBrush brush = new SolidBrush( Card.ColorOf( Card.Part.Counter ) );
            Bitmap icon = GameWindow.DisplayManager.SuitSign( 4, this.BackColor );

            using ( CardPainter painter = new CardPainter( graphics ) )
            {
                for ( int player = 0; player < this.Seats.Length; player++ )
                {
                    nameBox.Location = new Point(
                        left + player * spacing,
                        this.Height - 2 - nameBox.Height
                    );
                    // A seat's name is drawn only while its CardCounts entry is non-zero;
                    // ScoreTrick raises it by one for each scored pile.
                    if ( State.CardCounts[player] != 0 )
                        painter.DrawText( this.Seats[player].Name, Card.ColorOf( Card.Part.Highlight ), ResourceCache.NameFont, nameBox );

                    // origins sit Dimensions.b + 2 above the name box, and offsets move each
                    // further pile up by step; both arrays go to base.PaintWonPiles.
                    origins[player] = new Point(
                        left + player * spacing,
                        this.Height - 4 - nameBox.Height - Dimensions.b
                    );
                    offsets[player] = new Point( 0, -step );

                    // left cancels out, leaving player * spacing + 8.
                    int textX = origins[player].X + 8 - left;
                    // Counter lines stack upward from the name box in steps of Metrics.i.Height +
                    // 2: PairCounts first with the SuitSign image 14 px right of it, FlushCounts
                    // second, StraightCounts third, TripleCounts fourth. The shifts apply to the
                    // whole sum, because + binds tighter than << in C#.
                    if ( State.PairCounts[player] != 0 )
                    {
                        Point position = new Point( textX, nameBox.Y - Metrics.i.Height - 2 );
                        graphics.DrawString( State.PairCounts[player].ToString(), Metrics.i, brush, position );
                        position.Offset( 14, 0 );
                        graphics.DrawImage( icon, position );
                    }
                    if ( State.FlushCounts[player] != 0 )
                    {
                        Point position = new Point( textX, nameBox.Y - ( Metrics.i.Height + 2 << 1 ) );
                        graphics.DrawString(
                            State.FlushCounts[player].ToString() + W( 15 ),
                            Metrics.i, brush, position
                        );
                    }
                    if ( State.StraightCounts[player] != 0 )
                    {
                        Point position = new Point( textX, nameBox.Y - ( Metrics.i.Height + 2 ) * 3 );
                        graphics.DrawString(
                            State.StraightCounts[player].ToString() + W( 16 ),
                            Metrics.i, brush, position
                        );
                    }
                    if ( State.TripleCounts[player] != 0 )
                    {
                        Point position = new Point( textX, nameBox.Y - ( Metrics.i.Height + 2 << 2 ) );
                        graphics.DrawString(
                            State.TripleCounts[player].ToString() + W( 17 ),
                            Metrics.i, brush, position
                        );
                    }
                }
            }
            // icon and brush are disposed only after the loop, since every seat's counters share
            // them.
            icon.Dispose();
            brush.Dispose();
            base.PaintWonPiles( State.CardCounts, origins, offsets, graphics );

            // AceColumn 4 is the value set by GameState and ResetCounts. ScoreTrick sets it to a
            // seat under Sound, and then the face of Card(4, o.c) is drawn over that seat's piles.
            if ( State.AceColumn != 4 )
            {
                // Face is wrapped in using, so the bitmap is disposed after drawing.
                using ( Bitmap image = new Card( 4, this.o.c ).Face )
                {
                    Rectangle target = new Rectangle(
                        origins[State.AceColumn],
                        new Size( Dimensions.a, Dimensions.b )
                    );
                    // Raised by step for each counted pile beyond the first, matching the -step
                    // offsets handed to base.PaintWonPiles for each player.
                    target.Offset( 0, -step * ( State.CardCounts[State.AceColumn] - 1 ) );
                    graphics.DrawImage(
                        image, target, 0, 0, Dimensions.a, Dimensions.b,
                        GraphicsUnit.Pixel, Card.StackOverlay.Attributes
                    );
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// picks the card to follow the trick with
    /// </summary>
    protected Card ComputeBestMove()
    {
        // Three branches by hand: non-zero hand.Q(suit) picks within suit, else non-zero
        // hand.Q(v.A) picks within v.A, else Engine.W is called and FindSourceCard chooses.
        // firstCard and secondCard are true when d holds one or two cards.
        int suit = d[0].P;
        Pile hand = i[g];
        Card choice = null;
        bool firstCard = d.Count == 1;
        bool secondCard = d.Count == 2;

        if ( hand.Q( suit ) != 0 )
        {
            // rank starts as the O of d.X(suit); later branches may raise it, or Engine.S may
            // rewrite it through ref.
            int rank = d.X( suit ).O;
            int next = g + 1;
            // Wraps at SeatCount (3), so seat 2 is followed by seat 0.
            if ( next == SeatCount ) next = 0;

            bool nextIsNotDeclarer = Declarer != next;
            bool nextVoid = i[next].Q( suit ) == 0;
            bool nextHasTrump = i[next].Q( v.A ) != 0;

            // Returns hand.P(suit) at once in two cases: d holds one card while nextVoid and
            // nextHasTrump are both true, or suit isn't v.A and d[1] has P equal to v.A.
            if (
                firstCard && nextVoid && nextHasTrump ||
                suit != v.A && secondCard && d[1].P == v.A
            )
                return hand.P( suit );

            // Rules for g other than Declarer; they may return early or leave choice set for the
            // checks below.
            if ( Declarer != g )
            {
                bool declarerVoid = i[Declarer].Q( suit ) == 0;
                // With one card in d and the next seat neither Declarer nor nextVoid, choice is
                // g's card just above rank and nextBest the next seat's. hand.P(suit) is returned
                // when g has none above rank, or when nextBest is below choice, Declarer isn't
                // declarerVoid, the next seat has Q(suit) above 1 or no v.A, and Declarer's X card
                // of suit is below choice.
                if ( !nextVoid && firstCard && nextIsNotDeclarer )
                {
                    choice = NextHigher( suit, rank );
                    Card nextBest = NextHigher( suit, rank, next );
                    if (
                        choice == null ||
                        nextBest != null &&
                        nextBest.O < choice.O &&
                        !declarerVoid &&
                        ( i[next].Q( suit ) > 1 || !nextHasTrump ) &&
                        i[Declarer].X( suit ).O < choice.O
                    )
                        return hand.P( suit );
                }
                // With two cards in d and d[1] in suit, the test is on d[1] when the next seat
                // isn't Declarer and on d[0] otherwise: its O equals rank, or declarerVoid is
                // true. If the test fails, or NextHigher finds nothing, hand.P(suit) is returned.
                if ( secondCard && d[1].P == suit )
                {
                    // Widened so it also holds when Declarer's X card of the suit outranks g's.
                    declarerVoid = declarerVoid || i[Declarer].X( suit ).O > hand.X( suit ).O;
                    if (
                        nextIsNotDeclarer && ( d[1].O == rank || declarerVoid ) ||
                        !nextIsNotDeclarer && ( d[0].O == rank || declarerVoid )
                    )
                        choice = NextHigher( suit, rank );

                    if ( choice == null )
                        return hand.P( suit );
                }
            }

            // Declarer, or a seat other than 0 with two cards in d and IsTrickFavourable true,
            // lets Engine.S decide; on true it plays hand.X(suit, rank) with the rank written
            // back. On false choice keeps its earlier value.
            if ( g == Declarer || g != 0 && secondCard && IsTrickFavourable )
            {
                if ( State.Engine.S( g, v.A, d.Count, suit, ref rank, true ) )
                    choice = hand.X( suit, rank );
            }
            else if ( firstCard )
            {
                // With one card in d and Declarer just before g, NextHigher is tried only when
                // ThirdPlayer's P card of suit has O below rank, or ThirdPlayer's Q is zero for
                // both suit and v.A with suit not v.A.
                if ( IsDeclarerPrevious )
                {
                    int third = ThirdPlayer;
                    int thirdCount = i[third].Q( suit );
                    if (
                        thirdCount != 0 && i[third].P( suit ).O < rank ||
                        thirdCount == 0 && suit != v.A && i[third].Q( v.A ) == 0
                    )
                        choice = NextHigher( suit, rank );
                }
                else if ( i[Declarer].Q( suit ) != 0 )
                {
                    // When Declarer's Q(suit) is non-zero, rank is lifted to Declarer's X card of
                    // suit if that is higher, so NextHigher must beat both.
                    int declarerRank = i[Declarer].X( suit ).O;
                    if ( declarerRank > rank )
                        rank = declarerRank;
                    choice = NextHigher( suit, rank );
                }
                else if ( suit != v.A && i[Declarer].Q( v.A ) == 0 )
                {
                    // Declarer's Q(suit) is zero here; NextHigher is tried only when suit isn't
                    // v.A and Declarer's Q(v.A) is zero.
                    choice = NextHigher( suit, rank );
                }
            }

            // Any path that set nothing falls back to hand.P(suit).
            if ( choice == null )
                choice = hand.P( suit );
            return choice;
        }

        // hand.Q(suit) is zero from here on.
        if ( hand.Q( v.A ) != 0 )
        {
            // following is the seat after g, wrapping at 3. With one card in d and following's Q
            // zero for suit but non-zero for v.A, choice is g's v.A card just above following's X
            // card of v.A, or null.
            int following = NextPlayer( g );
            if (
                firstCard &&
                i[following].Q( suit ) == 0 &&
                i[following].Q( v.A ) != 0
            ) {
                choice = NextHigher( v.A, i[following].X( v.A ).O );
            }
            else
            {
                // Engine.W(g, suit) is called because hand.Q(suit) is zero. trumpRank is the O of
                // d.X(v.A), or 0 when that is null, and choice is reset so only the rules below
                // can set it.
                State.Engine.W( g, suit );
                choice = d.X( v.A );
                int trumpRank = choice == null ? 0 : choice.O;
                choice = null;
                // Same seat test as in the suit branch, but through Engine.P; on true it plays
                // hand.X(v.A, trumpRank) with the rank written back.
                if ( g == Declarer || g != 0 && d.Count == 2 && IsTrickFavourable )
                {
                    if ( State.Engine.P( g, v.A, d.Count, suit, ref trumpRank ) )
                        choice = hand.X( v.A, trumpRank );
                }
                else
                {
                    // firstCard and secondCard exclude each other, so at most one of these two
                    // assignments runs; the second also needs a non-zero trumpRank.
                    if ( firstCard && !IsDeclarerPrevious && i[Declarer].Q( suit ) == 0 )
                        choice = HigherThanHolder( v.A, Declarer );
                    if ( secondCard && IsTrickFavourable && trumpRank != 0 )
                        choice = NextHigher( v.A, trumpRank );
                }
            }
            // With nothing chosen, hand.P(v.A) is played.
            if ( choice == null )
                choice = hand.P( v.A );
        }
        else
        {
            // With hand.Q zero for both suit and v.A, Engine.W is called for suit and, when v.A
            // isn't 0, for v.A; hand.X of the SuitByLength(g, true) suit backs up a null from
            // FindSourceCard.
            State.Engine.W( g, suit );
            if ( v.A != 0 )
                State.Engine.W( g, v.A );
            choice = FindSourceCard( suit );
            if ( choice == null )
                choice = hand.X( base.SuitByLength( g, true ) );
        }
        return choice;
    }

    /// <summary>
    /// places the status text next to the current player
    /// </summary>
    private void PlaceStatusBox()
    {
        // CardGameBase.a takes v.B in a trump contract and null otherwise; OnPaint draws the
        // status text only while it is null.
        CardGameBase.a = State.IsTrumpContract ? v.B : null;
        Point anchor;
        int x;
        // Seat 0 puts the box at the right edge, just above MessageLabel and a Dimensions.b band;
        // seat 2 puts it 82 left of Anchors[1]; seat 1 puts it Dimensions.a + 12 right of
        // Anchors[0]. Both anchored cases lift it by its height plus 12.
        switch ( g )
        {
        case 0:
            State.StatusBox.Location = new Point(
                this.Width - State.StatusBox.Width,
                this.Height - Dimensions.b - 4 - this.MessageLabel.Height - State.StatusBox.Height
            );
            break;
        case 2:
            State.StatusBox.Location = new Point(
                ( (Point) Anchors[1] ).X - 82,
                ( (Point) Anchors[1] ).Y - State.StatusBox.Height - 12
            );
            break;
        default:
            anchor = (Point) Anchors[g - 1];
            x = g == 1 ? anchor.X + Dimensions.a + 12 : anchor.X - 82;
            State.StatusBox.Location = new Point( x, anchor.Y - State.StatusBox.Height - 12 );
            break;
        }
        Point location = State.StatusBox.Location;
        // StatusLocation keeps the box's top-left for OnPaint; v.X gets the same point moved by
        // (24, 2).
        State.StatusLocation = location;
        Rectangle area = State.StatusBox;
        // The shift doubles Height + 1, so area spans two lines; moved up by Height + 1 it covers
        // the box and the line above, where OnPaint draws the head of wrapped text. Example:
        // Height 13 gives an area 28 tall starting 14 above the box.
        area.Height = State.StatusBox.Height + 1 << 1;
        location.Offset( 24, 2 );
        v.X = location;
        area.Offset( 0, -( State.StatusBox.Height + 1 ) );
        Invalidate( area );
    }

    /// <summary>
    /// Tries ranks rank - 1 down to 1 and stops at the first where i[player].O(suit, lower) is
    /// true, storing i[player].X(suit, lower) in card. card is left unchanged on false. Example:
    /// rank 5 tries 4, 3, 2, 1 in that order.
    /// </summary>
    private bool FindLowerCard( int rank, int player, int suit, ref Card card )
    {
        for ( int lower = rank - 1; lower > 0; lower-- )
        {
            if ( i[player].O( suit, lower ) )
            {
                card = i[player].X( suit, lower );
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks seat g's card for following d and plays it through PlayCard. Under Hint with v.A
    /// non-zero ComputeBestMove is tried first; an exception from it is swallowed, so the rules
    /// below run.
    /// </summary>
    protected override void HandleTap()
    {
        Pile hand = i[g];
        Card card = null;
        if ( HasOption( GameOption.Hint ) && v.A != 0 )
        {
            try
            {
                card = ComputeBestMove();
            }
            catch { }
            if ( card != null )
            {
                PlayCard( card, ref hand );
                return;
            }
        }

        int suit = d[0].P;
        // simple is true when AutoFinish is off; it switches between the option-aware search and
        // the plainer rules below.
        bool simple = !HasOption( GameOption.AutoFinish );

        // With hand.Q(suit) zero, Engine.W(g, suit) is called before any choice.
        if ( hand.Q( suit ) == 0 )
        {
            State.Engine.W( g, suit );
            // Under Sound, hand.X(4, o.c) is played whenever hand.O(4, o.c) is true, ahead of
            // every other rule.
            if ( HasOption( GameOption.Sound ) && hand.O( 4, this.o.c ) )
            {
                card = hand.X( 4, this.o.c );
            }
            else if ( !simple )
            {
                if ( HasOption( GameOption.Tooltip ) || HasOption( GameOption.Undo ) )
                {
                    // suits collects, in ascending order from 1 to 4, each suit where hand.O is
                    // true for o.d under Tooltip or for o.e under Undo.
                    ArrayList suits = new ArrayList();
                    for ( int candidate = 1; candidate < 5; candidate++ )
                    {
                        if (
                            HasOption( GameOption.Tooltip ) && hand.O( candidate, this.o.d ) ||
                            HasOption( GameOption.Undo ) && hand.O( candidate, this.o.e )
                        )
                            suits.Add( candidate );
                    }
                    if ( suits.Count >= 1 )
                    {
                        int chosen = 0;
                        if (
                            HasOption( GameOption.Tooltip ) &&
                            HasOption( GameOption.Undo ) &&
                            suits.Contains( 4 )
                        ) {
                            // With both options on and 4 in suits, the last entry is taken, which
                            // is 4 since entries were added in ascending order.
                            chosen = suits.Count - 1;
                        }
                        else
                        {
                            // Otherwise the suit with the smallest hand.Q wins; the strict > keeps
                            // the earlier suit on ties. Example: Q values 3, 1, 1 choose index 1.
                            for ( int index = 1; index < suits.Count; index++ )
                            {
                                if ( hand.Q( (int) suits[chosen] ) > hand.Q( (int) suits[index] ) )
                                    chosen = index;
                            }
                        }
                        // o.d is used when Tooltip is on and hand.O is true for it in the chosen
                        // suit; otherwise o.e.
                        int rank = HasOption( GameOption.Tooltip ) && hand.O( (int) suits[chosen], this.o.d )
                            ? this.o.d
                            : this.o.e;
                        card = hand.X( (int) suits[chosen], rank );
                    }
                }
                // With no option card found, hand.X of the SuitByLength(g, true) suit is played.
                if ( card == null )
                    card = hand.X( base.SuitByLength( g, true ) );
            }
            else
            {
                // Outside fast mode with hasTrump, Engine.P gets the O of d.X(v.A), or 0, and
                // either names a v.A rank to play or hand.P(v.A) is played; otherwise
                // FindBestCandidate picks among suits other than suit and v.A.
                bool hasTrump = hand.O( v.A, false );
                if ( !State.IsFastMode && hasTrump )
                {
                    card = d.X( v.A );
                    int trumpRank = card == null ? 0 : card.O;
                    card = State.Engine.P( g, v.A, d.Count, suit, ref trumpRank )
                        ? hand.X( v.A, trumpRank )
                        : hand.P( v.A );
                }
                else
                {
                    card = FindBestCandidate( ref hand, suit );
                }
                // Without hasTrump and with a selection, Engine.W is also called for v.A.
                if ( !hasTrump && State.HasSelection )
                    State.Engine.W( g, v.A );
            }
        }
        else
        {
            // With hand.Q(suit) non-zero, highest starts as the O of base.LowestOrHighest over d
            // for suit, with CanFinish as the flag.
            int highest = base.LowestOrHighest( ref d, suit, State.CanFinish ).O;
            if ( !simple )
            {
                // remaining counts the seats still to play after g; the pre-decrement runs the
                // loop once per later seat. Example: three seats and one card in d give remaining
                // 2, so one pass for seat g + 1.
                int remaining = this.Seats.Length - d.Count;
                int other = g + 1;
                while ( ( remaining = remaining - 1 ) > 0 )
                {
                    if ( other == this.Seats.Length ) other = 0;
                    ArrayList ranks = State.Engine.K( g, other, suit );
                    if ( ranks.Count > 0 && (int) ranks[0] > highest )
                        highest = (int) ranks[0];
                    other++;
                }
                // FindLowerCard plays g's card just below highest. With none, hand.X(suit) is
                // taken, and if it is an active option rank (o.c in suit 4 under Sound, o.d under
                // Tooltip, o.e under Undo) one further FindLowerCard step below it is tried,
                // keeping it when nothing is lower.
                if ( !FindLowerCard( highest, g, suit, ref card ) )
                {
                    card = hand.X( suit );
                    if (
                        HasOption( GameOption.Sound ) && suit == 4 && card.O == this.o.c ||
                        ( HasOption( GameOption.Tooltip ) && card.O == this.o.d ||
                          HasOption( GameOption.Undo ) && card.O == this.o.e )
                    )
                        FindLowerCard( card.O, g, suit, ref card );
                }
            }
            else
            {
                // Engine.S is asked only when suit is v.A or d.O(v.A, true) is false, and its ref
                // rank selects hand.X(suit, highest); otherwise, or on false, LowestOrHighest over
                // the hand with !CanFinish decides.
                if ( v.A == suit || !d.O( v.A, true ) )
                {
                    if ( State.Engine.S( g, v.A, d.Count, suit, ref highest, !State.CanFinish ) )
                        card = hand.X( suit, highest );
                }
                if ( card == null )
                    card = base.LowestOrHighest( ref hand, suit, !State.CanFinish );
            }
        }
        // Every path ends here; PlayCard receives hand by ref.
        PlayCard( card, ref hand );
    }

    /// <summary>
    /// With v.b false it becomes true and Engine.N runs with fresh = !v.C; a fresh call turns Talon
    /// up, scores it to the seat before Declarer, starts play and returns with v.b still true. A
    /// non-fresh call, and every call with v.b true, ends in the redeal below.
    /// </summary>
    protected override void RecycleWaste()
    {
        if ( !v.b )
        {
            v.b = true;
            bool fresh = !v.C;
            State.Engine.N( Declarer, ref Played, ref Seats, fresh );
            if ( fresh )
            {
                TurnFaceUp( ref Talon );
                // Declarer == 0 ? 2 : Declarer - 1 is the seat before Declarer among three.
                ScoreTrick( ref Talon, Declarer == 0 ? 2 : Declarer - 1 );
                Phase = GameWindow.GamePhase.Playing;
                GameWindow.DisplayManager.Repaint();
                return;
            }
        }
        else
        {
            int index = Talon.Count;
            // Walks Talon backwards because each card is removed as it is moved into Played.
            while ( index-- > 0 )
            {
                Card card = Talon[index];
                Talon.Remove( card );
                card.FaceUp = false;
                // Each card goes face down into Played at base.RandomNumber(Played.Count),
                // spreading Talon's cards through Played.
                Played.Insert( base.RandomNumber( Played.Count ), card );
            }
            // Only the area at x 248, 2 * (Dimensions.a + 1) wide and Dimensions.b tall, is
            // repainted.
            Invalidate( new Rectangle( 248, 2, ( Dimensions.a + 1 ) * 2, Dimensions.b ) );
        }
        v.b = false;
        RedealHands();
    }

    /// <summary>
    /// adds the points of a won pile to a player
    /// </summary>
    private void ScoreTrick( ref Pile pile, int player )
    {
        // Every scored pile is counted, including the one from RecycleWaste, and the count comes
        // before the trump contract's early return.
        State.CardCounts[player]++;
        // A trump contract adds only BoardController.ColumnCount per pile and skips every bonus
        // below.
        if ( State.IsTrumpContract )
        {
            Points[player] += State.BoardController.ColumnCount;
            return;
        }
        // Hint and Redo bonuses apply only when the pile is d itself, not Talon from RecycleWaste.
        // Redo needs Played.Count at least o.a minus twice the seat count, which is o.a - 6 with
        // three seats.
        if ( pile.Equals( d ) )
        {
            if ( HasOption( GameOption.Hint ) )
                Points[player] += State.BoardController.Padding;

            if (
                HasOption( GameOption.Redo ) &&
                Played.Count >= o.a - ( Seats.Length << 1 )
            ) {
                Points[player] += State.BoardController.MaxHeight;
                State.TripleCounts[player]++;
            }
        }
        // Under Sound, a pile where pile.O(4, o.c) is true adds MaxLength and records the seat in
        // AceColumn for PaintBoard's overlay.
        if ( HasOption( GameOption.Sound ) && pile.O( 4, o.c ) )
        {
            Points[player] += State.BoardController.MaxLength;
            State.AceColumn = player;
        }
        // Under Shuffle, the count from pile.Q(4) is multiplied by MinLength and added to
        // PairCounts. Example: Q 2 with MinLength 10 adds 20 points.
        if ( HasOption( GameOption.Shuffle ) )
        {
            int count = pile.Q( 4 );
            Points[player] += count * State.BoardController.MinLength;
            State.PairCounts[player] += count;
        }
        // Tooltip and Undo each check suits 1 to 4 separately, so one pile can add Step several
        // times; Tooltip feeds StraightCounts and Undo FlushCounts, which PaintBoard labels with
        // W(16) and W(15).
        if ( HasOption( GameOption.Tooltip ) )
        {
            for ( int suit = 1; suit < 5; suit++ )
            {
                if ( pile.O( suit, o.d ) )
                {
                    Points[player] += State.BoardController.Step;
                    State.StraightCounts[player]++;
                }
            }
        }
        if ( HasOption( GameOption.Undo ) )
        {
            for ( int suit = 1; suit < 5; suit++ )
            {
                if ( pile.O( suit, o.e ) )
                {
                    Points[player] += State.BoardController.Step;
                    State.FlushCounts[player]++;
                }
            }
        }
    }

    /// <summary>
    /// paints this control
    /// </summary>
    /// <param name="graphics">buffered graphics</param>
    public override void PaintBackground( Graphics graphics )
    {
        // The base call gets null instead of graphics; the table colour is then filled over
        // Dimensions.ScoreSheet on the graphics passed in.
        base.PaintBackground( null );

        using ( SolidBrush table = new SolidBrush( Card.ColorOf( Card.Part.Table ) ) )
            graphics.FillRectangle(
                table,
                Dimensions.ScoreSheet
            );

        int x = 35;
        int y = Dimensions.ScoreSheet.Y + 2;
        Rectangle cell = Dimensions.ScoreSheet;
        // With Dimensions.ScoreSheet 484 wide, as OnParentChanged sets it, and three players: (484 - 35) /
        // 3 = 149.
        int columnWidth = ( cell.Width - x ) / this.Seats.Length;

        cell.Size = new Size( columnWidth, Metrics.i.Height + 2 );

        using ( CardPainter painter = new CardPainter( graphics ) )
        {
            Pen pen = new Pen(
                Card.ColorOf( Card.Part.Border )
            );

            // Each seat gets a vertical rule from the header down to 45 above the sheet's bottom,
            // with its ShortName just right of it.
            for ( int player = 0; player < this.Seats.Length; player++ )
            {
                graphics.DrawLine( pen, x, y, x, Dimensions.ScoreSheet.Bottom - 45 );
                cell.Location = new Point( x, y );
                painter.DrawText( this.Seats[player].ShortName, Card.ColorOf( Card.Part.Text ), Metrics.i, cell );
                x += columnWidth;
            }
            // A horizontal rule from x 8 to 480 runs 3 below the header row.
            y += cell.Height + 3;
            graphics.DrawLine( pen, 8, y, 480, y );
            pen.Dispose();
            cell.Height = Metrics.i.Height;
            // Rows 1 to 7 come first. Each DrawScoreRows call ends with a totals row below its
            // block, and y then skips that row plus 3 before rows 8 to Capacity. cell is shared by
            // ref and may be resized for the result line.
            DrawScoreRows( 0, 7, ref y, columnWidth, painter, ref cell );
            y += cell.Height + 3;
            DrawScoreRows( 7, State.BoardController.Capacity, ref y, columnWidth, painter, ref cell );
        }
    }


    /// <summary>
    /// Shuffle or Sound; with either, CanAcceptCard, MarkVoidSuits, AutoPlaceCard and
    /// AutoPlaceCardSearch treat cards with P 4 apart.
    /// </summary>
    private bool HasSpecialSuitRule
    {
        get { return HasOption( GameOption.Shuffle ) || HasOption( GameOption.Sound ); }
    }

    /// <summary>
    /// books the scores once player one has played out the hand
    /// </summary>
    protected override bool ResetDealState()
    {
        // Books only once i[0].Count is 0; before that it returns false without calling base. Each
        // seat's Points go through ApplyOffset into its ScoreRows, negated under AutoFinish.
        // Example: Points 12 books -12 with AutoFinish and 12 without.
        if ( this.i[0].Count == 0 )
        {
            State.CanFinish = false;
            int sign = HasOption( GameOption.AutoFinish ) ? -1 : 1;
            for ( int player = 0; player < this.Seats.Length; player++ )
                State.BoardController.ApplyOffset(
                      sign * this.Points[player],
                    ref this.ScoreRows[player]
                );

            // Advance runs once after all seats are booked; State.X, State.Y and the static
            // StatusText are cleared before the base reset.
            State.BoardController.Advance();
            State.X = Point.Empty;
            State.Y = Point.Empty;
            GameState.StatusText = "";

            return base.ResetDealState();
        }
        return false;
    }


    protected override void SelectAutoSource()
    {
        int suit = base.SuitByLength( Chooser, true );
        Pile hand = i[Chooser];
        // v.A stays 0 unless Chooser holds at least two cards of the suit and the X card of it ranks
        // above half of o.b. Example: o.b = 8 needs rank 5 or more.
        v.A =
            ( hand.Q( suit ) < 2 || hand.X( suit ).O < ( o.b >> 1 ) + 1 )
            ? 0
            : suit;
    }


    protected override void HandleActivation( object sender, EventArgs args )
    {
        // UpdateStatusText refreshes CanFinish and StatusText before the phase is set and the box
        // is placed.
        UpdateStatusText();

        // An empty Talon counts as Ready and leaves the status box where it is.
        if ( this.Talon.Count == 0 )
        {
            this.Phase = GameWindow.GamePhase.Ready;
        }
        else
        {
            this.Phase = GameWindow.GamePhase.Playing;
            this.PlaceStatusBox();
        }

        GameWindow.DisplayManager.Repaint();
    }

    private void ChooseTrump(
        Hashtable ranks,
        ArrayList suits,
        int       minimum
    ) {
        // Works on a clone so the caller's list keeps its order; ordered is then sorted by
        // SuitStrengths.
        ArrayList ordered = (ArrayList)
            suits.Clone();

        DealEngine.SortByScore(
            DealEngine.SuitStrengths( ranks, suits ),
            ref ordered
        );
        // first and second come from Engine.A with Declarer and, as second argument, 0 and then 2
        // when Declarer is 1 or 1 otherwise.
        Hashtable first = State.Engine.A( Declarer, 0 );
        Hashtable second =
            State.Engine.A( Declarer, Declarer == 1 ? 2 : 1 );

        // Leading suits are dropped while first or second has at least minimum ranks in them; the
        // loop stops at the first suit where neither does, or when one suit is left. Example:
        // minimum 4 with first holding 5 ranks of the top suit drops it and tests the next.
        while ( ordered.Count != 1 )
        {
            int suit = (int) ordered[0];
            if ( !HasAtLeast( first, suit, minimum ) && !HasAtLeast( second, suit, minimum ) )
                break;

            ordered.Remove( suit );
        }
        // The front entry left over becomes v.A.
        this.v.A = (int) ordered[0];
    }

    protected Card FindBestCandidate( ref Pile hand, int excluded )
    {
        // Walks every suit except excluded and v.A and takes one card per suit from
        // base.LowestOrHighest with !CanFinish; the first suit with a non-zero count wins outright
        // since bestCount is still 0. Returns null when no suit qualifies.
        Card best = null;
        int bestCount = 0;
        int bestWeight = 0;
        ArrayList suits = CardGameBase.K( State.Engine.SuitCount );
        suits.Remove( excluded );
        suits.Remove( v.A );

        foreach ( int suit in suits )
        {
            int count = 0;
            int weight = hand.W( suit, ref count );

            if ( count != 0 )
            {
                Card candidate = base.LowestOrHighest( ref hand, suit,
                    !State.CanFinish
                );
                // A later candidate replaces best when neither fast mode nor CanFinish is on and
                // its O is not above best's; or when its weight beats bestWeight or its count is
                // at least bestCount, and either CanFinish holds with O not below best's, or fast
                // mode holds with O below best's or best's O being o.d or o.e while the
                // candidate's is neither.
                if (
                    bestCount == 0 ||
                    (
                        ( !State.IsFastMode && !State.CanFinish && candidate.O <= best.O ) ||
                        ( ( weight > bestWeight || count >= bestCount ) &&
                          (
                            (
                                State.CanFinish &&
                                candidate.O >= best.O
                            ) || (
                                State.IsFastMode && ( candidate.O < best.O ||
                                ( ( best.O == o.d ||
                                    best.O == o.e
                                  ) && ( candidate.O != o.d
                                   && candidate.O != o.e
                                ) ) )
                            )
                          )
                        )
                    )
                ) {
                    best = candidate;
                    bestCount = count;
                    bestWeight = weight;
                }
            }
        }
        return best;
    }


    private ArrayList CollectRanks( int suit, int player )
    {
        // Builds an ascending list of ranks 1 to o.b for which i[player].O(suit, rank) is true; it
        // is empty when none are.
        ArrayList ranks = new ArrayList();
        for ( int rank = 1; rank <= o.b; rank++ )
            if ( i[player].O( suit, rank ) ) ranks.Add( rank );

        return ranks;
    }


    private bool CompareHolders(
        int      suit,
        int      other,
        out bool secondClear,
        bool     skipDeclarer,
        bool     skipOther
    ) {
        // With both skip flags set, returns true with secondClear true and no comparison.
        // Otherwise a skipped holder gets an empty list, and MatchRanks runs twice: Declarer
        // against g with other as third, then other against g with Declarer as third. The second
        // pass sees the lists as the first left them, since MatchRanks removes entries.
        secondClear = true;
        if ( !skipDeclarer || !skipOther )
        {
            ArrayList own = CollectRanks( suit, g );
            ArrayList declarer =
                ( skipDeclarer ) ? new ArrayList()
                                 : CollectRanks( suit, Declarer );
            ArrayList third =
                ( skipOther ) ? new ArrayList()
                              : CollectRanks( suit, other );

            int losses = 0;

            MatchRanks( ref declarer, ref own, ref third, ref losses );

            // MatchRanks resets losses to 0 on entry, so each pass's count stands alone.
            bool firstClear = losses == 0;

            MatchRanks( ref third, ref own, ref declarer, ref losses );

            secondClear = losses == 0;

            // The result is the first pass's flag; secondClear carries the second's.
            return firstClear;
        }
        return secondClear;
    }


    protected Card FindSourceCard( int excluded )
    {
        // Looks at suits other than excluded and v.A with non-zero i[g].Q. A suit where
        // CompareHolders is true returns its i[g].P card at once if clear is also true; otherwise
        // the longest such suit wins, the lower O breaking ties. Suits where it is false are kept
        // aside for when no suit passed.
        Card best = null;
        ArrayList suits =
            CardGameBase.K( State.Engine.SuitCount );

        suits.Remove( excluded );
        suits.Remove( v.A );

        int third = ThirdPlayer;
        bool clear = false;
        int bestCount = 0;
        ArrayList fallbackCards = new ArrayList();
        ArrayList fallbackCounts = new ArrayList();

        foreach ( int suit in suits )
        {
            int count = i[g].Q( suit );
            Card candidate = i[g].P( suit );

            if ( count != 0 )
            {
                // A holder whose P card of the suit is null is skipped inside CompareHolders.
                if ( this.CompareHolders(
                         suit,
                         third,
                     out clear,
                         i[Declarer].P( suit ) == null,
                         i[third].P( suit ) == null
                ) ) {
                    if ( clear ) return candidate;
                    if (
                        bestCount == 0 ||
                        count > bestCount ||
                        count == bestCount && best.O > candidate.O
                    ) {
                        best = candidate;
                        bestCount = count;
                    }
                }
                else
                {
                    fallbackCards.Add( candidate );
                    fallbackCounts.Add( count );
                }
            }
        }
        if ( best == null )
        {
            // Same rule for the kept-aside suits: the larger count wins, the lower O on equal
            // counts.
            bestCount = (int) fallbackCounts[0];
            best = (Card) fallbackCards[0];
            for ( int index = 1; index < fallbackCards.Count; index++ )
            {
                int count = (int) fallbackCounts[index];
                Card candidate = (Card) fallbackCards[index];
                if (
                    bestCount < count ||
                    ( bestCount == count && best.O > candidate.O )
                ) {
                    best = candidate;
                    bestCount = count;
                }
            }
        }
        return best;
    }

    private void DrawForCurrentPlayer()
    {
        Pile hand = i[g];
        // Takes the last card of Stock. g moves on only while v.b is false.
        hand.MoveIn( ref Stock, Stock.Count - 1, g == 0 );

        if ( !v.b )
        if ( ( g = g + 1 ) == Seats.Length ) g = 0;
    }

    private int ThirdPlayer {
        get
        {
            // Returns the first entry of PlayerIndices left after removing Declarer and g; when g
            // is Declarer only one seat is removed and the first of the two left is returned.
            ArrayList players = PlayerIndices;
            players.Remove( Declarer );
            players.Remove( g );
            return (int) players[0];
        }
    }

    protected override void ComputeValidMoves()
    {
        // Repaints from Talon.Location(0) over 2 * (Dimensions.a + 2) by Dimensions.b; the shift
        // applies to the whole sum.
        Invalidate(
          new Rectangle(
              Talon.Location( 0 ),
              new Size( Dimensions.a + 2 << 1,
                        Dimensions.b
              )
          )
        );

        // ranks starts from DealEngine.RanksOf(i[Declarer]) and loses each rank IsPickUpAllowed
        // would refuse under the same options, plus the whole v.A list when a selection exists;
        // DiscardOne picks from what is left.
        Hashtable ranks = DealEngine.RanksOf( i[Declarer] );

        if ( HasOption( GameOption.Sound ) )
        {
            ( (ArrayList)
              ranks[ 4 ] ).Remove( o.c );
        }

        if ( HasOption( GameOption.Shuffle ) )
        {
            ( (ArrayList) ranks[ 4 ] ).Clear();
        }

        if ( State.HasSelection )
        {
            ( (ArrayList)
              ranks[ v.A ] ).Clear();
        }

        RemoveRank( GameOption.Tooltip, o.d, ref ranks );
        RemoveRank( GameOption.Undo, o.e, ref ranks );

        // Fewer than two ranks are left to discard. Without HumanDeclares, the lists are rebuilt from the
        // full hand so that both DiscardOne calls still find a rank.
        if (
            ( (ArrayList) ranks[ 1 ] ).Count +
            ( (ArrayList) ranks[ 2 ] ).Count +
            ( (ArrayList) ranks[ 3 ] ).Count +
            ( (ArrayList) ranks[ 4 ] ).Count < 2
        ) {

            // With v.C false, IsPickUpAllowed accepts every card and RecycleWaste's next call with
            // v.b false counts as fresh.
            this.v.C = false;

            if ( !HumanDeclares )
            {
                MessageText = Seats[Declarer].ShortName + W( 10 );
                ranks = DealEngine.RanksOf( i[Declarer] );
                DiscardOne( ref ranks );
                DiscardOne( ref ranks );
                return;
            }

            // With HumanDeclares only the W(11) message is set, and the base logic below runs.
            MessageText = W( 11 );
        }
        else
        if ( !HumanDeclares )
        {
            // The two discards sit in finally so they still happen when base.KeepAces throws. The inner
            // catch then drops the exception.
            try
            {
                try
                {
                    if (
                        State.IsTrumpContract &&
                      !State.CanFinish
                    )
                        base.KeepAces( ref ranks );
                }
                catch { }
            }
            finally
            {
                this.DiscardOne( ref ranks );
                this.DiscardOne( ref ranks );
            }
            return;
        }

        // Reached with HumanDeclares, whether or not enough ranks were left.
        base.ComputeValidMoves();
    }

    private static bool HasOption( GameOption option )
    {
        // Every bit of the flag must be set in the static Options byte, which all instances share.
        // Example: Options 0x22 gives Shuffle and Sound but not Hint.
        return ( GameState.Options & (byte) option ) == (byte) option;
    }
    private bool TryOption( GameOption option, int suit, int rank, bool lead )
    {
        // TryPlay runs only when the option is on, since && stops at a false HasOption.
        return HasOption( option ) && base.TryPlay( suit, rank,
                   lead, ref State.Engine
        );
    }

    private static void MatchRanks(
        ref ArrayList first,
        ref ArrayList own,
        ref ArrayList third,
        ref int       losses
    ) {
        // Compares the top entries of first and own, and of third while it lasts, round by round.
        // When first's top beats both, first loses it and own and third lose their lowest; when
        // own's top beats third's, own loses it, losses grows, and first and third lose their
        // lowest; otherwise third loses that rank by value. Example: first [3, 6], own [2, 5],
        // third [4]: round one 6 wins, leaving [3], [5], []; round two 5 beats 3 and 0, so losses
        // is 1.
        losses = 0;
        int ownIndex = own.Count;
        int thirdIndex = third.Count;
        int firstIndex = first.Count;
        while ( firstIndex != 0 && ownIndex != 0 )
        {
            int firstRank = (int) first[ firstIndex = firstIndex - 1 ];
            int ownRank = (int) own[ ownIndex = ownIndex - 1 ];
            bool thirdEmpty = thirdIndex == 0;
            // An exhausted third counts as rank 0.
            int thirdRank = ( thirdEmpty ) ? 0 : (int) third[ thirdIndex = thirdIndex - 1 ];
            if ( firstRank > ownRank && firstRank > thirdRank )
            {
                first.RemoveAt( firstIndex );
                own.RemoveAt( 0 );
                if ( !thirdEmpty ) third.RemoveAt( 0 );
            }
            else
            if ( ownRank > thirdRank )
            {
                own.RemoveAt( ownIndex );
                losses = losses + 1;
                first.RemoveAt( 0 );
                if ( !thirdEmpty ) third.RemoveAt( 0 );
            }
            else
            {
                third.Remove( thirdRank );
                own.RemoveAt( 0 );
                first.RemoveAt( 0 );
            }
        }
    }

    private void ShowBanner()
    {
        // Sets the phase back to Bidding with Started and opens a banner 4 * Dimensions.a - 14
        // wide and Dimensions.b tall. Both shifts halve whole differences: x is (496 - width) / 2
        // and y is (MessageLabel.Top - Dimensions.b) / 2.
        this.Phase = GameWindow.GamePhase.Bidding | GameWindow.GamePhase.Started;

        int width = 4 * Dimensions.a - 14;

        OpenBanner(
            new Point(
                496 - width >> 1,
                MessageLabel.Top - Dimensions.b >> 1
            ),
            new Size( width, Dimensions.b ),
            Card.ColorOf( Card.Part.Border ),
            Card.ColorOf( Card.Part.Table )
        );
    }


    private void RemoveRank(
          GameOption option,
          int        rank,
      ref Hashtable  ranks
    ) {
        // ArrayList.Remove deletes the first entry equal to the boxed rank, by value, in each of
        // suits 1 to 4; a missing rank is ignored.
        if ( HasOption( option ) )
        for ( int suit = 1; suit < 5; suit++ )
        {
            ( (ArrayList) ranks[ suit ] ).Remove( rank );
        }
    }

    private Card HigherThanHolder(
        int suit,
        int player
    ) {
        // Returns g's card from NextHigher just above the O of player's X card of suit, or null
        // when player's Q(suit) is zero or NextHigher finds none.
        return ( this.i[player].Q( suit ) != 0 )?
            NextHigher( suit, this.i[player].X( suit ).O )
            : null;
    }

    /// <summary>
    /// renders message over the screen
    /// </summary>
    protected override void OnPaint( PaintEventArgs args )
    {
        try
        {
            base.OnPaint( args );
            PaintTable( args );

            // Draws only while CardGameBase.a is null (PlaceStatusBox sets it in a trump contract) and
            // the phase is past Ready. Any painting exception is dropped.
            if ( CardGameBase.a == null && Phase > GameWindow.GamePhase.Ready )
            {

            string text = GameState.StatusText;
            SizeF size = args.Graphics.MeasureString( text, Metrics.i );
            Brush brush = new SolidBrush(
                Card.ColorOf( Card.Part.Text )
            );

            // Text wider than StatusBox splits at its second space, or its first when there is
            // only one. The head is drawn one box height plus 1 above StatusLocation unless that Y
            // is 5, and the tail the same distance below the head. Example: "a b c" splits into "a
            // b" and "c".
            if ( size.Width > State.StatusBox.Width )
            {
                int firstSpace = text.IndexOf( ' ' );
                int split = text.IndexOf( ' ', firstSpace + 1 );
                if ( split == -1 ) split = firstSpace;
                Point position = State.StatusLocation;
                if ( position.Y != 5 ) position.Y -= State.StatusBox.Height + 1;
                args.Graphics.DrawString(
                    text.Substring( 0, split ),
                    Metrics.i,
                    brush,
                    position.X, position.Y
                );
                position.Y += State.StatusBox.Height + 1;
                args.Graphics.DrawString(
                    text.Substring( split + 1 ),
                    Metrics.i,
                    brush,
                    position.X, position.Y
                );
            }
            else
            {
                args.Graphics.DrawString(
                    text,
                    Metrics.i,
                    brush,
                    State.StatusLocation.X, State.StatusLocation.Y
                );
            }
            brush.Dispose();

            }
        }
        catch { }
    }
    /// <summary>
    /// labels
    /// </summary>
    /// <param name="args"></param>
    protected override void OnParentChanged( EventArgs args )
    {
        // The layout below runs only when a parent is set, and each such call appends two more
        // Anchors; PlaceStatusBox reads only entries 0 and 1.
        base.OnParentChanged( args );
        if ( this.Parent != null )
        {
            // MessageLabel sits just above a Dimensions.b + 2 band at the bottom.
            this.MessageLabel.Location = new Point(
                0,
                this.Height - Dimensions.b - 2 - this.MessageLabel.Height
            );
            this.v.a = new Point(
                463,
                336
            );

            // Anchors[0] is the left side anchor and Anchors[1] the right one at the same Y. PlaceStatusBox
            // reads both.
            this.Anchors.Add(
                new Point(
                    2,
                    ( this.Height - this.MessageLabel.Height >> 1 ) + 2
                )
            );
            this.Anchors.Add(
                new Point(
                    496 - Dimensions.a - 2,
                    ((Point) Anchors[0]).Y
                )
            );

            // Talon.FullCount is 2, and ScoreSheet is fixed at 484 by 358 at (6, 6);
            // PaintBackground takes column widths from that width.
            this.Talon.FullCount = 2;
            Dimensions.ScoreSheet = new Rectangle( 6, 6, 484, 358 );
        }
    }

    /// <summary>
    /// The match goes on while BoardController.IsIncomplete; DrawScoreRows reads this to decide on
    /// the result line.
    /// </summary>
    protected override bool MatchGoesOn { get { return State.BoardController.IsIncomplete; } }

    /// <summary>
    /// initialized game elements
    /// </summary>
    protected override void InitializeGame()
    {
        // Disposes any earlier DealEngine before creating a new one and handing it d and, by ref,
        // i and Seats.
        if ( State.Engine != null )
        {
            State.Engine.Dispose();
        }
        State.Engine = new DealEngine();
        State.Engine.X( ref d );
        State.Engine.W( ref this.i, ref this.Seats );

        this.Phase = GameWindow.GamePhase.Bidding | GameWindow.GamePhase.Started;
        // Chooser becomes Declarer before any bid is made, so the helpers below read Declarer as
        // Chooser.
        Declarer = Chooser;

        PuzzleBoard board = (PuzzleBoard) State.BoardController;
        int top;

        // With HumanDeclares set, the bid is left to the board panels and nothing is chosen here.
        if ( HumanDeclares )
        {
            board.BuildButtons();

            // Both panels sit 120 above MessageLabel's top, TopPanel at x 128 and BottomPanel 120
            // to its right.
            top = this.MessageLabel.Top - 120;
            board.TopPanel.Location = new Point( 128, top );
            board.BottomPanel.Location = new Point(
                board.TopPanel.Location.X + 120,
                top
            );

            this.Controls.Add( board.TopPanel );
            this.Controls.Add( board.BottomPanel );
            return;
        }

        // ChooseBid runs first and may set v.A through ChooseTrump. The post-decrement tests
        // EvaluateBid's value against 0 and then uses it minus one. Example: EvaluateBid 7 makes
        // bid 6; 0 keeps ChooseBid's bid.
        int bid = this.ChooseBid();
        int evaluated = EvaluateBid( board );
        if ( evaluated-- != 0 )
            bid = evaluated;

        // ToggleBit and UpdateSelection record the bid for Declarer before BeginPlay starts play.
        board.ToggleBit( Declarer, bid );
        board.UpdateSelection();
        this.BeginPlay();
    }
    private bool IsTopRankCovered(
        int       start,
        int       column,
        int[]     counts,
        int       player,
        Pile      pile
    ) {
        // column comes from EvaluateBid as 4 to 7, so column - 3 is suit 1 to 4, and a zero count
        // returns true. Otherwise the pile card at start + count - 1 must have O above i[player]'s
        // X card of that suit.
        int count = counts[ column ];
        if ( count == 0 ) return true;
        return pile[ start + count - 1 ].O > this.i[player].X( column - 3 ).O;
    }

    protected override void UpdateOrRecycle()
    {
        // With v.b set, RecycleWaste handles the step alone; otherwise the base step runs and then
        // Engine.V with Declarer and Talon.
        if ( v.b )
        {
            RecycleWaste();
            return;
        }

        base.UpdateOrRecycle();

        State.Engine.V( Declarer, ref Talon );
    }

    /// <summary>
    /// renders scores
    /// </summary>
    private void DrawTotals(
        int            columnWidth,
        out int        total,
        Rectangle      cell,
        int            top,
        CardPainter    painter,
        int            rows
    ) {
        // Fills columns right to left from x = 496 - columnWidth - 15. Example: columnWidth 149
        // gives x 332, 183 and 34 for seats 2, 1 and 0. Each seat's sum over rows 0 to rows - 1 is
        // shown without sign, in the Text colour when positive and Negative otherwise. cell is a
        // copy here, so the caller's rectangle keeps its place.
        total = 0;
        int x = 496 - columnWidth - 15;
        for ( int player = this.Seats.Length - 1; player >= 0; player-- )
        {
            cell.Location = new Point( x, top );
            total = 0;
            for ( int row = 0; row < rows; row++ )
                total = total + base.BookedScore( player, row );

            painter.DrawText(
                Math.Abs( total ).ToString(),
                ( total > 0 )? Card.ColorOf( Card.Part.Text )
                             : Card.ColorOf( Card.Part.Negative ),
                Metrics.i,
                cell
            );
            x -= columnWidth;
        }
    }


    /// <summary>
    /// rates the computer's hand together with the talon and picks a bid
    /// </summary>
    private int EvaluateBid( PuzzleBoard board )
    {
        // result is 0 and is returned only when no rule below returns first.
        int result = 0;

        // Below 50 in Seats[Chooser].Strength the result stays 0, so InitializeGame keeps ChooseBid's value.
        if ( this.Seats[Chooser].Strength >= 50 )
        {
            Pile combined = new Pile();
            combined.E( new Point(
                  this.Width,
                  this.Height
              ),
              1,
              0,
              0
            );
            // Works on copies, so neither i[Chooser] nor Talon is changed by the evaluation.
            foreach ( Card held in i[Chooser] )
                combined.Add(
                    new Card( held.P, held.O )
                );

            // Scanning combined, once a card with P at or above the talon card's P is met, the
            // copy goes before the first card from there whose P is greater or whose O is lower.
            // If combined.O is then false for the talon card's P and O, the copy is appended.
            foreach ( Card talonCard in Talon )
            {
                bool found = false;
                Card copy = new Card( talonCard.P, talonCard.O );
                foreach ( Card held in combined )
                {
                    if ( found || held.P >= talonCard.P )
                    {
                        found = true;
                        if ( held.P > talonCard.P || held.O < talonCard.O )
                        {
                            combined.Insert(
                                combined.IndexOf( held ),
                                copy
                            );
                            break;
                        }
                    }
                }
                if ( !combined.O( talonCard.P, talonCard.O ) )
                    combined.Add( copy );
            }
            // own, first and second are CountSuits arrays: entries 0 to 3 hold W's return for
            // suits 1 to 4 and entries 4 to 7 its ref output. own covers combined, first i[0],
            // second whichever of seats 1 and 2 isn't Chooser.
            int[] own = CountSuits( combined ), first = CountSuits( this.i[0] );

            int other = Chooser == 1 ? 2 : 1;
            int[] second = CountSuits( this.i[other] );
            bool qualifies = true;
            int index;
            // qualifies stays true only if no suit has own[index] below 20 together with own[index
            // + 4] above 2, or combined.O false for both 8 and 7, or for both 6 and 5. With it and
            // level 10 set for Chooser the result is 11.
            for ( index = 0; index < 4; index++ )
            {
                if (
                    own[index] < 20 &&
                    (
                        own[index + 4] > 2 || (
                        !combined.O( index + 1, 8 ) &&
                        !combined.O( index + 1, 7 )
                      ) || (
                        !combined.O( index + 1, 6 ) &&
                        !combined.O( index + 1, 5 )
                      ) )
                )
                {
                    qualifies = false;
                    break;
                }
            }
            if ( qualifies && board.IsSet( Chooser, 10 ) ) return 11;

            // Only the lowest level from 7 to 9 that is set for Chooser is tried; the break below ends
            // the search after it whether or not a bid was returned.
            for ( int level = 7; level < 10; level++ )
            {
                if ( board.IsSet( Chooser, level ) )
                {
                    // Any exception inside the column search is swallowed.
                    try
                    {
                    // FindLongSuit moves column to the next entry from 4 to 7 that is at least 4,
                    // and the loop's increment then steps past it; -1 ends the search. A column
                    // counts only when first and second both differ from 4 there.
                    for ( int column = 4; column < 8; column++ )
                    {
                        column = FindLongSuit( own, column );
                        if ( column == -1 ) break;

                        if ( first[column] != 4
                          && second[column] != 4
                        ) {
                            int start = combined.
                                        IndexOf( combined.X( column - 3 ) );
                            int strength = own[column];

                            // strength starts at own[column] and, when both other hands pass
                            // IsTopRankCovered, grows by one for each other suit with an o.b card,
                            // one with both o.c and o.d cards, and one more when all three are
                            // there.
                            if (
                                IsTopRankCovered( start, column, first, 0, combined )
                             && IsTopRankCovered( start, column, second, other, combined )
                            ) {
                                for ( int suit = 1; suit < 5; suit++ )
                                {
                                    if ( suit == column - 3 ) continue;

                                    bool hasTop = ( combined.X( suit, o.b ) != null );
                                    if ( hasTop )
                                        strength++;

                                    bool hasPair = combined.X( suit, o.c ) != null &&
                                                   combined.X( suit, o.d ) != null;
                                    if ( hasPair ) strength++;
                                    if ( hasTop && hasPair ) strength++;
                                }
                            }
                            // Level 10 for Chooser with strength above 8 gives 11; otherwise
                            // strength 7 or more gives level + 1.
                            if ( board.IsSet( Chooser, 10 ) && strength > 8 ) return 11;
                            if ( strength >= 7 ) return level + 1;
                        }
                    }
                    } catch{}
                    break;
                }
            }
            // The second test fails on the first suit with own above 10, own[index + 4] at most 3
            // and combined.O true for 8, or for both 7 and 6; or with own[index + 4] above 3 and
            // own above 15.
            qualifies = true;
            for ( index = 0; index < 4; index++ )
            {
                if (
                    (
                        own[index] > 10 &&
                        own[index + 4] <= 3 &&
                        ( combined.O( index + 1, 8 ) || combined.O( index + 1, 7 ) && combined.O( index + 1, 6 ) )
                    ) ||  (
                        own[index + 4] > 3 &&
                        own[index] > 15
                    )
                )
                {
                    qualifies = false;
                    break;
                }
            }
            // On passing, level 6 set gives 7, else the lowest set level from 0 to 5 gives that
            // level plus one.
            if ( qualifies )
            {
                if ( board.IsSet( Chooser, 6 ) ) return 7;
                for ( index = 0; index < 6; index++ )
                    if ( board.IsSet( Chooser, index ) ) return index + 1;
            }
            else if ( index == 3 )
            {
                // Runs only when the second test failed at index 3. ratio is own[3] / own[7] in
                // integer division. Level 1 gives 2 when both other hands have a larger ratio,
                // their divisors kept at least 1, or when own[7] is at most 2; level 5 then gives
                // 6.
                int ratio = own[3] / own[7];
                if (
                    ( first[3] / Math.Max( first[7], 1 ) ) > ratio &&
                    ( second[3] / Math.Max( second[7], 1 ) ) > ratio ||
                    own[7] <= 2
                ) {
                    if ( board.IsSet( Chooser, 1 ) ) return 2;
                }
                if ( board.IsSet( Chooser, 5 ) ) return 6;
            }
        }
        return result;
    }

    /// <summary>
    /// checks that none of the listed players holds a higher card of the suit
    /// </summary>
    /// <param name="players">ArrayList</param>
    /// <param name="card">Card</param>
    /// <returns>true if none holds a higher card</returns>
    private bool IsHighest( ArrayList players, Card card )
    {
        // Returns false at the first listed player with non-zero Q of card.P whose P card has O
        // above card.O; an empty list gives true.
        bool highest = true;
        foreach ( int player in players )
        {
            if(
              i[player].Q( card.P ) != 0 &&
              i[player].P( card.P ).O > card.O
            ) {
                highest = false;
                break;
            }
        }
        return highest;
    }
    /// <summary>
    /// fits sprites
    /// </summary>
    protected override void LayoutPiles()
    {
        // i[0] starts at x 248, Dimensions.b + 2 above the bottom; the side piles use the same
        // sideTop formula as LayoutControls, all with arguments 1, 0, 0, before base.LayoutPiles
        // runs.
        i[0].E(
            new Point(
                248,
                this.Height - Dimensions.b - 2
            ),
            1, 0, 0
        );
        int sideTop = ( this.Height - this.MessageLabel.Height >> 1 ) - Dimensions.b;

        i[1].E(
                new Point( 2, sideTop ),
                1, 0, 0
        );

        i[ Seats.Length - 1 ].E(
                new Point(
                    496 - Dimensions.a - 2,
                    sideTop
                ),
                1, 0, 0
        );

        base.LayoutPiles();
    }

    private void MarkVoidSuits()
    {
        // When HasSpecialSuitRule holds and d[0].P is 4, Engine.W(g, suit) is called for suits 1,
        // 2 and 3; otherwise nothing happens.
        if (
            HasSpecialSuitRule &&
            this.d[0].P == 4
        ) {
            int suit = 1;
            while ( suit < 4 )
                State.Engine.W( g, suit++ );
        }
    }


    /// <summary>
    /// stops game
    /// </summary>
    protected override void ReleaseResources()
    {
        // The base release runs first; the engine is then disposed and cleared, and InitializeGame
        // builds a new one.
        base.ReleaseResources();
        if ( State.Engine != null )
        {
            State.Engine.Dispose();
            State.Engine = null;
        }
    }


    private bool TakeFromStock()
    {
        int stock = this.Stock.Count;
        int talon = this.Talon.Count;
        // A talon of one always takes the last stock card. Otherwise this needs v.b, a talon other
        // than 2, at most 26 stock cards and Stock.Countdown below 9.
        if ( talon == 1 ||
             (
                this.v.b &&
                talon != 2 &&
                stock      <= 26  &&
                this.Stock.Countdown   <   9
             )
        ) {
            // The last Stock card, index stock - 1, moves into Talon with false as MoveIn's last
            // argument.
            Talon.MoveIn( ref Stock, stock - 1, false );
            return true;
        }
        return false;
    }
    private int[] CountSuits( Pile pile )
    {
        // Entry suit gets W's return for suit + 1, and entry suit + 4 gets W's ref output for the
        // same suit; EvaluateBid reads both halves.
        int[] counts = new int[ 8 ];
        for ( int suit = 0; suit < 4; suit++ )
            counts[suit] = pile.W( suit + 1, ref counts[suit + 4] );

        return counts;
    }
    private int FindLongSuit(
        int[] counts,
        int   start
    ) {
        // Returns the first column from start to 7 whose count is at least 4, or -1.
        for ( int column = start; column < 8; column++ )
        if ( counts[column] >= 4 )
        return column;

        return -1;
    }

    private void AdvanceDeal()
    {
        // TakeFromStock is tried first; only when it declines does the Chooser check run and
        // DrawForCurrentPlayer move a card to seat g. Exceptions are dropped, and finally repaints
        // either way.
        if ( !this.TakeFromStock() )
        {
            try
            {
            // Runs only for Chooser at seat 0 or 2, on Chooser's own turn, with an even hand size.
            if (
              Chooser != 1 &&
              g == Chooser &&
              i[g].Count % 2 == 0
            ) {
                // The board is evaluated only while Stock.Count equals o.a.
                if ( this.Stock.Count == o.a )
                {
                    // HintActive is set and HintApplied cleared before the board is evaluated;
                    // ShowExpectedContract runs below if either is still true.
                    State.HintActive = true;
                    State.HintApplied = false;
                    State.CurrentBoard = (PuzzleBoard) State.BoardController;

                    // Chooser 2 with EvaluateState false calls CheckBlocked. For Chooser 0,
                    // HintActive is cleared and the set levels are counted: lowCount over 0 to 6,
                    // highCount over 7 to 10.
                    if (
                      !State.CurrentBoard.EvaluateState( Chooser ) &&
                            Chooser == 2
                    ) {
                            State.CurrentBoard.CheckBlocked();
                    }
                    else if ( Chooser == 0 )
                    {
                        State.HintActive = false;
                        int lowCount = 0;

                        for ( int level = 0; level < 7; level++ )
                        if ( State.CurrentBoard.IsSet( 0, level ) )
                            lowCount++;

                        int highCount = 0;

                        for ( int level = 7; level < 11; level++ )
                        if ( State.CurrentBoard.IsSet( 0, level ) )
                            highCount++;

                        // No low level with only level 10 among the high ones sets IsBlocked true;
                        // any low level with no high level sets it false. HintApplied is set in
                        // just those two cases. Example: lowCount 0, highCount 1 and level 10 set
                        // gives IsBlocked true.
                        switch ( lowCount )
                        {
                        case 0:
                            if (
                              State.CurrentBoard.IsSet( 0, 10 ) &&
                              highCount == 1
                            ) {
                                State.CurrentBoard.IsBlocked = true;
                                State.HintApplied = true;
                            }
                            break;
                        default:
                            if ( highCount == 0 )
                            {
                                State.CurrentBoard.IsBlocked = false;
                                State.HintApplied = true;
                            }
                            break;
                        }
                    }
                }
                if (
                    State.HintActive ||
                    State.HintApplied
                ) {
                    base.ShowExpectedContract( State.CurrentBoard.IsBlocked );
                }
            }

            DrawForCurrentPlayer();

            }
            catch{}
            finally
            {
                GameWindow.DisplayManager.Repaint();
            }
        }
    }


    protected override void AutoPlaceCard()
    {
        // lead is true when AutoFinish is off; candidates is filled by Engine.Q for seat g.
        bool lead = !HasOption( GameOption.AutoFinish );
        ArrayList candidates = new ArrayList();
        Card card = null;
        State.Engine.Q( g, ref candidates );
        int rank;

        int limit = 5;

        // When i[g].Count equals i[g].Q(4), only suit-4 option ranks are tried, in the order Sound
        // o.c, Tooltip o.d, Undo o.e; the first TryOption that succeeds ends the call after
        // MarkVoidSuits.
        if ( i[g].Count == i[g].Q( 4 ) )
        {
            if (
                this.TryOption( GameOption.Sound, 4, o.c, lead ) ||
                this.TryOption( GameOption.Tooltip, 4, o.d, lead ) ||
                this.TryOption( GameOption.Undo, 4, o.e, lead )
            ) { this.MarkVoidSuits(); return; }
        }
        else
        {
            if ( HasOption( GameOption.Tooltip ) ||
                 HasOption( GameOption.Undo )
            ) {
                // Options exactly 0x7F, every flag, or fast mode limits the search to suits 1 to
                // 3; otherwise suits 1 to 4 are tried, Tooltip before Undo in each.
                int end = ( GameState.Options == 0x7F || State.IsFastMode ) ? 4 : 5;
                for ( int suit = 1; suit < end; suit++ )
                {
                    if (
                        this.TryOption( GameOption.Tooltip, suit, o.d, lead ) ||
                        this.TryOption( GameOption.Undo, suit, o.e, lead )
                    ) { this.MarkVoidSuits(); return; }
                }
            }
            // HasSpecialSuitRule lowers limit to 4 and removes the value 4 from candidates, so the
            // loop below covers suits 1 to 3.
            if ( this.HasSpecialSuitRule )
            {
                limit = 4;
                candidates.Remove( limit );
            }
        }

        // v.A is out of candidates from here on.
        candidates.Remove( v.A );

        // When leading with any candidate left, i[g].P of the first candidate's suit is played.
        if (
            lead &&
            candidates.Count != 0
        ) {
            PlayCard( i[g].P( (int) candidates[0] ), ref i[g] );
            this.MarkVoidSuits();
            return;
        }

        // Otherwise each suit below limit that isn't in candidates, or every suit when leading,
        // gets base.LowestOrHighest with !lead || CanFinish; a null card skips the suit.
        for ( int suit = 1; suit < limit; suit++ )
        {
            if (
                !candidates.Contains( suit )
                || lead
            ) {
                card = base.LowestOrHighest( ref i[g], suit,
                    !lead || State.CanFinish
                );

                if ( card != null )
                {
                    rank = card.O;
                    if ( lead )
                    {
                        // When leading, Engine.S is asked about one rank above the LowestOrHighest card if
                        // CanFinish is set, and one below otherwise.
                        if ( State.CanFinish )
                            rank++;
                        else
                            rank--;

                        // A true answer from Engine.S plays i[g].X(suit, rank) with the rank
                        // written back.
                        if (
                            State.Engine.S( g, v.A, 0, suit, ref rank,
                                  !State.CanFinish
                            )
                        ) {
                            PlayCard( i[g].X( suit, rank ), ref i[g] );
                            this.MarkVoidSuits();
                            return;
                        }
                    }
                    else
                    {
                        // When not leading, base.TryPlay decides; false moves on to the next suit,
                        // and if none succeeds the method ends without calling PlayCard itself.
                        if ( base.TryPlay( suit, rank,
                             lead,
                             ref State.Engine
                        )
                        ) {
                            this.MarkVoidSuits();
                            return;
                        }
                    }
                }
            }
        }
    }

    protected override void AutoPlaceCardSearch( bool force )
    {
        Pile hand = i[g];
        Card card;
        // Under Hint with v.A non-zero, ChooseLead is tried first; an exception counts as no card.
        if ( HasOption( GameOption.Hint ) && v.A != 0 )
        {
            card = null;
            try
            {
                card = ChooseLead( hand );
            }
            catch{}
            if ( card != null )
            {
                PlayCard( card, ref hand );
                return;
            }
        }

        // limit leaves out the hand.Q(4) count when HasSpecialSuitRule holds and that count isn't
        // the whole hand; the scan below looks only at hand[0] to hand[limit - 1].
        int limit   = hand.Count;
        int specialCount = hand.Q( 4 );
        if ( limit != specialCount && this.HasSpecialSuitRule )
        {
            limit -= specialCount;
        }

        int chosen   = -1;

        // With AutoFinish and Shuffle, and Played, hand and i[0] all giving O false for (4, o.c),
        // holder is others[0] when i[holder].O(4, o.c) is true, else others[1]. In suits 1 to 3
        // where holder's Q is zero and hand and i[0] both have non-zero Q, the hand's P card is
        // played when i[0]'s P card has O not below it.
        if (
          HasOption( GameOption.AutoFinish ) &&
          HasOption( GameOption.Shuffle ) &&
          !Played.O( 4, o.c ) &&
          !hand.O( 4, o.c ) &&
          !i[0].O( 4, o.c )
        ) {
            ArrayList others =
                CardGameBase.K( this.Seats.Length - 1 );
            others.Remove( g );
            int holder = (int) others[0];
            if ( !i[holder].O( 4, o.c ) )
                holder = (int) others[1];

            for ( int suit = 1; suit < 4; suit++ )
            {
                if (
                    hand.Q( suit ) != 0 &&
                    i[holder].Q( suit ) <= 0 &&
                    i[0].Q( suit ) != 0
                ) {
                    int ownRank = hand.P( suit ).O;
                    int humanRank = i[0].P( suit ).O;
                    if ( humanRank >= ownRank )
                    {
                        PlayCard( hand.X( suit, ownRank ), ref hand );
                        return;
                    }
                }
            }
        }
        // chosen holds a hand index. A card is looked at only when the scan is open or its P
        // differs from hand[chosen]'s; position is the hand index of LowestOrHighest for that P,
        // with AutoFinish or CanFinish as the flag.
        for ( int index = 0; index < limit; index++ )
        {
            Card current = hand[index];
            bool open = chosen == -1;
            if (
                open
            ||
                current.P != hand[chosen].P
            ) {
                int position = hand.IndexOf(
                       base.LowestOrHighest(
                           ref   hand,
                                 current.P,
                                 HasOption( GameOption.AutoFinish )
                              || State.CanFinish
                ) );

                // The suit is complete when Played and hand together hold all o.b of its cards. Suit
                // v.A never counts as complete.
                bool complete = (
                    current.P != v.A &&
                    Played.Q( current.P ) + hand.Q( current.P ) == o.b
                );

                // Without AutoFinish a complete suit is taken at once. Otherwise the first suit
                // seen becomes chosen, and a later one replaces it and ends the scan only if the
                // rank check leaves open false: with AutoFinish or CanFinish, no rank below
                // current.O has Played.O false; else none from o.b down to above current.O.
                if ( !HasOption( GameOption.AutoFinish ) )
                {
                    if ( complete )
                    {
                        chosen = position;
                        break;
                    }
                }
                if ( open )
                {
                    chosen = position;
                }
                else
                {
                    if ( HasOption( GameOption.AutoFinish ) || State.CanFinish )
                    {
                        if ( complete ) continue;

                        for ( int rank = 1; rank < current.O; rank++ )
                        {
                            if ( !Played.O( current.P, rank ) )
                            {
                                open = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for ( int rank = o.b; rank > current.O; rank-- )
                        {
                            if ( !Played.O( current.P, rank ) )
                            {
                                open = true;
                                break;
                            }
                        }
                    }
                    if ( !open )
                    {
                        chosen = position;
                        break;
                    }
                }
            }
        }

        Card lead = hand[chosen];
        // players is the list from K(Seats.Length - 1) without g, with 0 inserted at the front.
        ArrayList players = CardGameBase.K( this.Seats.Length - 1 );
        players.Remove( g );
        players.Insert( 0, 0 );

        // Under AutoFinish, when IsHighest holds for lead, later suits are checked in turn: a P
        // card at index limit or beyond stops the search, and each earlier one for which IsHighest
        // fails replaces lead, the last such one standing.
        if (
            HasOption( GameOption.AutoFinish ) &&
            IsHighest( players, lead )
        ) {
            for (
              int suit = lead.P + 1; suit < 5; suit++
            ) {
                Card candidate = i[g].P( suit );
                if ( candidate != null )
                {
                    if ( i[g].IndexOf( candidate ) >= limit )
                    {
                        break;
                    }
                    else
                    if (
                      !this.IsHighest( players, candidate )
                    ) {
                        lead = candidate;
                    }
                }
            }
        }
        // MarkVoidSuits follows PlayCard.
        PlayCard( lead, ref hand );
        MarkVoidSuits();
    }

    protected override object CombineBytes( object first, object second )
    {
        // Writes the first half of first, then from second a run half its length starting at a
        // quarter of its length. Example: two 8-byte arrays give first[0..3] followed by
        // second[2..5].
        MemoryStream stream = new MemoryStream();
        int length = ( (byte[]) first ).Length >> 1;
        stream.Write( (byte[]) first, 0, length );
        length = ( (byte[]) second ).Length >> 1;
        stream.Write( (byte[]) second, length >> 1, length );
        return stream.GetBuffer();
    }

    private Card NextHigher( int suit, int rank )
    {
        // Scans ranks above rank up to o.b and returns i[g].X(suit, higher) for the first where
        // i[g].O is true, or null; the three-argument overload does the same on i[player].
        for ( int higher = rank + 1; higher <= o.b; higher++ )
        {
            if ( i[g].O( suit, higher ) )
                return i[g].X( suit, higher );
        }
        return null;
    }

    private Card NextHigher( int suit, int rank, int player )
    {
        Pile hand = i[player];
        for ( int higher = rank + 1; higher <= o.b; higher++ )
        {
            if ( hand.O( suit, higher ) )
                return hand.X( suit, higher );
        }
        return null;
    }

    /// <summary>
    /// picks the bid and trump for the declarer
    /// </summary>
    private int ChooseBid()
    {
        // Starts from a clone of the Engine.A table; each Talon card's O is added to its suit's
        // list when base.RandomNumber(101) is at most Seats[Declarer].Strength, and that list is
        // re-sorted.
        Hashtable ranks = (Hashtable) State.Engine.A( Declarer, Declarer ).Clone();
        ArrayList suitRanks;
        foreach ( Card card in Talon )
        {
            if ( base.RandomNumber( 101 ) <= this.Seats[Declarer].Strength )
            {
                suitRanks = (ArrayList) ranks[card.P];
                suitRanks.Add( card.O );
                suitRanks.Sort();
            }
        }

        PuzzleBoard board = (PuzzleBoard) State.BoardController;
        ArrayList suits = CardGameBase.K( 4 );
        // weak stays true unless some suit has SuitStrength at least 5 and passes both nested
        // tests: count at most 4 or strength at least 18, then count at most 6, strength at least
        // 25, or no rank 1.
        bool weak = true;
        foreach ( int suit in suits )
        {
            suitRanks = (ArrayList) ranks[suit];
            int strength = DealEngine.SuitStrength( ranks, suit );
            int count = suitRanks.Count;
            if ( strength >= 5 )
            {
                if ( count <= 4 || strength >= 18 )
                {
                    if ( count <= 5 || strength >= 25 || !suitRanks.Contains( 1 ) || count <= 6 )
                    {
                        weak = false;
                        break;
                    }
                }
            }
        }

        // A weak hand bids 6 when that level is set for Declarer; otherwise PickRandomValue from 5
        // runs, and any result other than 11 is returned.
        int bid = 6;
        if ( weak )
        {
            if ( board.IsSet( Declarer, bid ) )
                return bid;
            bid--;
            bid = board.PickRandomValue( Declarer, bid );
            if ( bid != 11 )
                return bid;
        }

        ArrayList ordered = (ArrayList) suits.Clone();
        // total is SortByScore's return over SuitCounts, which also orders ordered; strong needs
        // CountSuitsWith for o.b plus CountSuitsWithBoth for o.d and o.c to exceed SeatCount.
        int total = DealEngine.SortByScore( DealEngine.SuitCounts( ranks, suits ), ref ordered );
        bool strong =
            DealEngine.CountSuitsWith( ranks, 0, o.b, suits ) +
            DealEngine.CountSuitsWithBoth( ranks, 0, o.d, o.c, suits ) > SeatCount;

        // SeatCount (3) is the threshold for both sums.
        if ( total > SeatCount )
        {
            if ( strong )
            {
                // Level 10 is returned only when set for Declarer, 4 is in ordered and
                // SuitStrength of suit 4 exceeds 21; else FindNextValid from 6 may give a bid, and
                // then ChooseTrump sets v.A with total as minimum.
                bid = 10;
                if ( board.IsSet( Declarer, bid ) && ordered.Contains( 4 ) && DealEngine.SuitStrength( ranks, 4 ) > 21 )
                    return bid;

                bid = 6;
                if ( board.FindNextValid( Declarer, ref bid ) )
                {
                    ChooseTrump( ranks, ordered, total );
                    return bid;
                }
            }
        }

        // Fallback: PickRandomValue up to 10; a bid from 7 to 9 sets v.A to 0 when the two rank-1
        // counts add up to more than 4, and otherwise ChooseTrump sets it.
        bid = board.PickRandomValue( Declarer, 10 );
        if ( bid > 6 && bid < 10 )
        {
            if ( DealEngine.CountSuitsWith( ranks, 0, 1, suits ) + DealEngine.CountSuitsWithBoth( ranks, 0, 1, 2, suits ) > 4 )
                v.A = 0;
            else
                ChooseTrump( ranks, ordered, total );
        }
        return bid;
    }

    private static bool HasAtLeast( Hashtable ranks, int suit, int minimum )
    {
        // True when the suit's list has at least minimum entries.
        return ( (ArrayList) ranks[suit] ).Count >= minimum;
    }

    /// <summary>
    /// lays one card of the declarer aside
    /// </summary>
    private void DiscardOne( ref Hashtable ranks )
    {
        // keepHigh is true under AutoFinish or CanFinish. From the first suit of SuitsLeft(ranks,
        // 4), each later suit replaces chosen only when its hand.Q is larger and its W weight is
        // at most chosen's with keepHigh, or above it without; the losing suit is removed until
        // one is left.
        bool keepHigh = HasOption( GameOption.AutoFinish ) || State.CanFinish;
        ArrayList suits = DealEngine.SuitsLeft( ranks, 4 );
        Pile hand = i[Declarer];
        int chosen = (int) suits[0];
        int chosenWeight = 0;
        int weight = 0;
        hand.W( chosen, ref chosenWeight );
        int chosenCount = hand.Q( chosen );
        int removeAt = 0;
        while ( suits.Count != 1 )
        {
            int suit = (int) suits[1];
            hand.W( suit, ref weight );
            int count = hand.Q( suit );
            if (
                count > chosenCount &&
                ( keepHigh && weight <= chosenWeight || !keepHigh && weight > chosenWeight )
            ) {
                chosen = suit;
                chosenWeight = weight;
                chosenCount = count;
            }
            else
            {
                removeAt = 1;
            }
            suits.RemoveAt( removeAt );
            removeAt = weight = 0;
        }

        ArrayList chosenRanks = (ArrayList) ranks[chosen];
        // The rank removed from ranks is the last entry with keepHigh and the first otherwise, and
        // that card of Declarer's pile is laid aside with MoveRequest(false). Removing it lets the
        // second DiscardOne call choose another card.
        if ( keepHigh )
            removeAt = chosenRanks.Count - 1;
        chosenWeight = (int) chosenRanks[removeAt];
        chosenRanks.RemoveAt( removeAt );
        base.LayAside( hand.X( chosen, chosenWeight ), new MoveRequest( false ) );
    }

    protected override bool IsPickUpAllowed( Card card )
    {
        // Checks only while v.C is set. The refusal applies either way; the message is set only
        // with HumanDeclares.
        if ( v.C )
        {
            int rank = card.O;
            string prefix = W( 14 );
            // Checks run in this order: o.e under Undo, o.d under Tooltip, then for P 4 o.c under
            // Sound and any rank under Shuffle; the first match refuses.
            if ( HasOption( GameOption.Undo ) && rank == o.e )
            {
                if ( HumanDeclares )
                    MessageText = prefix + W( 1 );
                return false;
            }
            if ( HasOption( GameOption.Tooltip ) && rank == o.d )
            {
                if ( HumanDeclares )
                    MessageText = prefix + W( 2 );
                return false;
            }
            if ( card.P == 4 )
            {
                if ( HasOption( GameOption.Sound ) && rank == o.c )
                {
                    if ( HumanDeclares )
                        MessageText = prefix + W( 0 );
                    return false;
                }
                if ( HasOption( GameOption.Shuffle ) )
                {
                    if ( HumanDeclares )
                        MessageText = prefix + State.BoardController.Prefix;
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// picks the card to lead a trick with
    /// </summary>
    private Card ChooseLead( Pile hand )
    {
        Card choice = null;
        // next is the seat after g. For Declarer, the X card of v.A is led when no opponent's X
        // card of v.A is above it and fewer than two opponents have a null one.
        int next = NextPlayer( g );
        if ( g == Declarer )
        {
            ArrayList opponents = PlayerIndices;
            opponents.Remove( Declarer );
            bool topTrump = true;
            int voidCount = 0;
            if ( hand.Q( v.A ) > 0 )
            {
                Card trump = hand.X( v.A );
                foreach ( int opponent in opponents )
                {
                    Card opponentTrump = i[opponent].X( v.A );
                    if ( opponentTrump == null )
                        voidCount++;
                    else if ( opponentTrump.O > trump.O )
                    {
                        topTrump = false;
                        break;
                    }
                }
                if ( topTrump && voidCount < 2 )
                    return trump;
            }

            // Next, each suit other than v.A leads hand.P when CanOvertrump holds for either
            // arrangement of the two other seats; noTrump is whether hand.Q(v.A) is zero.
            int afterNext = NextPlayer( next );
            bool noTrump = hand.Q( v.A ) == 0;
            for ( int suit = 1; suit < 5; suit++ )
            {
                if ( suit != v.A )
                {
                    int count = hand.Q( suit );
                    if ( count != 0 )
                    {
                        choice = hand.P( suit );
                        if (
                            CanOvertrump( afterNext, next, suit, choice, count, noTrump ) ||
                            CanOvertrump( next, afterNext, suit, choice, count, noTrump )
                        )
                            return choice;
                    }
                }
            }

            // Then the first suit from Engine.Q other than v.A leads its P card; after that
            // Engine.S is asked per suit for a rank one below the O of hand.X.
            ArrayList voids = new ArrayList();
            State.Engine.Q( g, ref voids );
            voids.Remove( v.A );
            if ( voids.Count != 0 )
                return hand.P( (int) voids[0] );

            for ( int suit = 1; suit < 5; suit++ )
            {
                if ( suit != v.A )
                {
                    Card highest = hand.X( suit );
                    if ( highest != null )
                    {
                        int rank = highest.O - 1;
                        if ( State.Engine.S( g, v.A, 0, suit, ref rank, true ) )
                            return hand.X( suit, rank );
                    }
                }
            }
            choice = null;
        }
        else
        {
            // With Declarer at 0, each suit other than v.A leads its P card when seat next has a
            // v.A P card and zero Q(suit), Declarer's P card of suit has higher O, and Declarer's
            // X card of v.A is null or above next's.
            if ( Declarer == 0 )
            {
                // With Declarer at seat 0 and g at seat 2, next would be Declarer itself, so seat 1 is used
                // instead.
                if ( next == Declarer )
                    next = 1;
                for ( int suit = 1; suit < 5; suit++ )
                {
                    if ( suit != v.A )
                    {
                        int count = hand.Q( suit );
                        if ( count != 0 )
                        {
                            choice = hand.P( suit );
                            Card declarerLow = i[Declarer].P( suit );
                            Card partnerTrump = i[next].P( v.A );
                            Card declarerTrump = i[Declarer].X( v.A );
                            if (
                                partnerTrump != null &&
                                i[next].Q( suit ) == 0 &&
                                declarerLow != null &&
                                choice.O < declarerLow.O
                            ) {
                                if ( declarerTrump == null || declarerTrump.O > partnerTrump.O )
                                    return choice;
                            }
                        }
                    }
                }
                choice = null;
            }

            // Then hand's X card of v.A leads when Declarer's Q(v.A) is non-zero and its X card of
            // v.A is lower.
            if ( hand.Q( v.A ) > 0 )
            {
                Card trump = hand.X( v.A );
                if ( i[Declarer].Q( v.A ) != 0 && i[Declarer].X( v.A ).O < trump.O )
                    return trump;
            }

            // For suits where Declarer's Q is at least 1: hand.X leads when hand.O is true for 7
            // with ThirdPlayer's O true for 6 and Q above 1, or hand.O is true for both 7 and 6,
            // or hand.O for 6 with ThirdPlayer's for 7 and Q above 1. Otherwise, with hand.Q above
            // 1, hand.P leads when g and ThirdPlayer split 7 and 6.
            int third = ThirdPlayer;
            for ( int suit = 1; suit < 5 && choice == null; suit++ )
            {
                if ( i[Declarer].Q( suit ) >= 1 )
                {
                    if (
                        hand.O( suit, 7 ) && ( i[third].O( suit, 6 ) && i[third].Q( suit ) > 1 || hand.O( suit, 6 ) ) ||
                        hand.O( suit, 6 ) && i[third].O( suit, 7 ) && i[third].Q( suit ) > 1
                    ) {
                        choice = hand.X( suit );
                    }
                    else if ( hand.Q( suit ) > 1 )
                    {
                        if (
                            hand.O( suit, 7 ) && i[third].O( suit, 6 ) ||
                            hand.O( suit, 6 ) && i[third].O( suit, 7 )
                        )
                            choice = hand.P( suit );
                    }
                }
            }
            if ( choice != null )
                return choice;

            // Last, each suit's hand.P card: led at once when Declarer's X card is null; with
            // ThirdPlayer's X null and zero Q(v.A), NextHigher above Declarer's X; when Declarer
            // is the seat after g, led if Declarer's X and P cards are distinct and both below
            // ThirdPlayer's, or it beats Declarer's X; otherwise hand.X leads when above
            // Declarer's X.
            for ( int suit = 1; suit < 5 && choice == null; suit++ )
            {
                Card candidate = hand.P( suit );
                if ( candidate != null )
                {
                    Card thirdHigh = i[third].X( suit );
                    Card declarerHigh = i[Declarer].X( suit );
                    int thirdTrumps = i[third].Q( v.A );
                    if ( declarerHigh == null )
                    {
                        choice = candidate;
                        break;
                    }
                    if ( thirdHigh == null )
                    {
                        if ( thirdTrumps == 0 )
                            choice = NextHigher( suit, declarerHigh.O );
                    }
                    else if ( Declarer == ( g == 2 ? 0 : g + 1 ) )
                    {
                        Card declarerLow = i[Declarer].P( suit );
                        Card thirdLow = i[third].P( suit );
                        if (
                            declarerHigh.O < thirdHigh.O &&
                            declarerLow.O < thirdLow.O &&
                            !object.ReferenceEquals( declarerHigh, declarerLow ) ||
                            candidate.O > declarerHigh.O
                        )
                            choice = candidate;
                    }
                    else
                    {
                        candidate = hand.X( suit );
                        if ( candidate.O > declarerHigh.O )
                            choice = candidate;
                    }
                }
            }
        }
        return choice;
    }

    protected override ArrayList DeckSizes
    {
        get
        {
            // A new list holding one group of 32 and 36 is built on every read.
            ArrayList groups =
                new ArrayList();

            ArrayList group =
                new ArrayList();

            group.Add( 32 );
            group.Add( 36 );

            groups.Add( group );
            return groups;
        }
    }

    private bool IsDeclarerPrevious
    {
        get
        {
            // True when Declarer sits just before g: 2 before 0, 0 before 1, 1 before 2.
            switch ( g )
            {
            case 0:
                return Declarer == 2;
            case 1:
                return Declarer == 0;
            default:
                return Declarer == 1;
            }
        }
    }

    protected override int TrickSize
    {
        // Fixed at 3, the same as SeatCount.
        get { return 3; }
    }

    private bool IsTrickFavourable
    {
        get
        {
            // Needs two cards in d. Example: suit 2 rank 3, then suit 2 rank 5, makes secondWins
            // true. The result is flipped unless Declarer sits just before g.
            Card first = d[0];
            Card second = d[1];
            bool secondWins =
                first.P == second.P && first.O < second.O ||
                first.P != v.A && second.P == v.A;
            if ( !IsDeclarerPrevious )
                return !secondWins;
            return secondWins;
        }
    }

    protected override int SeatCount
    {
        get { return 3; }
    }

    internal void BeginPlay()
    {
        // A trump contract with HumanDeclares only shows the banner and returns without entering
        // Playing; for the computer, CanFinish and StatusText are set as in UpdateStatusText.
        // Every other path places the status box, enters Playing and repaints.
        if ( State.IsTrumpContract )
        {
            if ( HumanDeclares )
            {
                ShowBanner();
                return;
            }
            State.CanFinish = !State.HasSelection;
            GameState.StatusText = State.CanFinish ? W( 12 ) : "";
        }
        PlaceStatusBox();
        Phase = GameWindow.GamePhase.Playing;
        GameWindow.DisplayManager.Repaint();
    }

    private void RedealHands()
    {
        // The engine gets i and Seats again before base.InitializeGame; calling through base skips
        // this class's InitializeGame override.
        State.Engine.W( ref i, ref Seats );
        base.InitializeGame();
        GameWindow.DisplayManager.Repaint();
    }

    private ArrayList PlayerIndices
    {
        get
        {
            // K(2) with 0 put at the front; ThirdPlayer and ChooseLead remove entries from the
            // list they get.
            ArrayList players = CardGameBase.K( 2 );
            players.Insert( 0, 0 );
            return players;
        }
    }

    private int NextPlayer( int player )
    {
        // Wraps at SeatCount (3): 2 goes to 0.
        int next = player + 1;
        if ( next != SeatCount )
            return next;
        return 0;
    }

    private bool CanOvertrump( int holder, int other, int suit, Card card, int count, bool noTrump )
    {
        // True when other's Q(v.A) is non-zero and its Q(suit) zero, and either noTrump holds or
        // holder's P card of suit exists with O above card's or holder's Q(suit) is below count.
        Card lowest = i[holder].P( suit );
        return i[other].Q( v.A ) != 0 &&
               i[other].Q( suit ) == 0 &&
               ( noTrump || lowest != null && ( lowest.O > card.O || i[holder].Q( suit ) < count ) );
    }
    #endregion
    #region enumerations

    public sealed class GameState
        : CardGameBase.StateBase
    {
        /// <summary>
        /// StatusText and Options are static, so every GameState and every game instance share
        /// them.
        /// </summary>
        internal static string StatusText;
        internal DealEngine Engine;
        private PuzzleBase board;
        internal bool CanFinish;
        internal bool IsHidden;
        internal bool IsAnimating;
        internal static byte Options;
        /// <summary>
        /// Per-seat counters replaced together by ResetCounts; ScoreTrick raises them and
        /// PaintBoard reads them.
        /// </summary>
        internal int[] CardCounts;
        internal int[] FlushCounts;
        internal int[] StraightCounts;
        internal int[] PairCounts;
        internal int[] TripleCounts;
        internal bool HintActive;
        internal bool HintApplied;
        internal PuzzleBoard CurrentBoard;
        /// <summary>
        /// StatusBox starts Empty, the constructor makes it 70 wide by Metrics.i.Height, and
        /// PlaceStatusBox moves it.
        /// </summary>
        internal Rectangle StatusBox = Rectangle.Empty;
        internal Point StatusLocation = Point.Empty;
        /// <summary>
        /// AceColumn 4 means no seat is recorded, and PaintBoard then skips the overlay.
        /// </summary>
        internal int AceColumn = 4;

        internal GameState(
            int                              first,
            int                              second,
            PuzzleBase.StringLookup          lookup,
            string                           prefix,
            PuzzleBoard.CompletionCallback   callback
        ) {
            // Builds the PuzzleBoard from callback and lookup and sets its Prefix; BoardController
            // returns it as PuzzleBase, and other code casts it back to PuzzleBoard.
            board = new PuzzleBoard( callback, lookup );
            board.Prefix = prefix;
            base.Y = Point.Empty;
            StatusBox = new Rectangle( 0, 0, 70, Metrics.i.Height );
        }

        internal PuzzleBase BoardController
        {
            get { return board; }
        }

        /// <summary>
        /// Options exactly 63, every flag except AutoFinish (0x40).
        /// </summary>
        internal bool IsFastMode
        {
            get { return Options == 63; }
        }

        internal bool IsTrumpContract
        {
            // Options exactly 1, Hint alone.
            get { return Options == 1; }
        }

        /// <summary>
        /// True when base.A is non-zero.
        /// </summary>
        internal bool HasSelection
        {
            get { return base.A != 0; }
        }

        /// <summary>
        /// Allocates five new arrays of count entries and resets AceColumn to 4.
        /// </summary>
        internal void ResetCounts( int count )
        {
            CardCounts = CreateCounts( count );
            FlushCounts = CreateCounts( count );
            StraightCounts = CreateCounts( count );
            PairCounts = CreateCounts( count );
            TripleCounts = CreateCounts( count );
            AceColumn = 4;
        }

        private static int[] CreateCounts( int count )
        {
            // new int[count] starts all zero in C#.
            int[] counts = new int[count];
            for ( int index = 0; index < count; index++ )
                counts[0] = 0;
            return counts;
        }

        internal delegate void ActionCallback();
    }

    /// <summary>
    /// Single-bit flags that HasOption tests against GameState.Options; 0x7F has all seven set.
    /// </summary>
    private enum GameOption
        : byte
    {
        Hint       = 1,
        Shuffle    = 2,
        Undo       = 4,
        Tooltip    = 8,
        Redo       = 0x10,
        Sound      = 0x20,
        AutoFinish = 0x40
    }

    #endregion
}

}
